using System;
using System.Net.Sockets;
using InSAT.MasterOpc.Common;
using System.Windows.Forms;


namespace Torleria.OPC.Generation8
{
	internal class DriverFactory : IDriverFactory
	{
		/// <summary>
		/// Интерфейс на системные сервисы, например, создание таймера и точки тренда.
		/// </summary>
		IServices _Services;

        string _appPath = "";
		public DriverFactory()
		{
            // Keeps the executable's folder, for example C:\App\srv.exe gives C:\App (and
            // /opt/app/srv.exe gives /opt/app); with no separator the full path is kept.
            _appPath = Application.ExecutablePath;
            int i = _appPath.LastIndexOfAny(new char[] { '\\', '/' });
            if(i!=-1)
                _appPath = _appPath.Substring(0, i);
		}

        public IDescriptionGenerator CreateGenerator()
        {
            return new DescriptionGenerator(_appPath);
        }

        /// <summary>
        /// The finally block logs the second message even when the MainDriver constructor throws,
        /// so the log alone does not prove that creation succeeded.
        /// </summary>
        public IDriver CreateDriver()
		{
            // Services must be set before this call, otherwise the Logger access throws
            // NullReferenceException.
            Services.Logger.AddMessage("Создается новый драйвер");
            try
            {
                return new MainDriver(_Services);
            }
            finally
            {
                Services.Logger.AddMessage("Драйвер создан");
            }
		}
		#region IDriverFactory
		public IServices Services
		{
			set
			{
				_Services = value;
			}
			get
			{
				return _Services;
			}
		}
		#endregion
	}
}
