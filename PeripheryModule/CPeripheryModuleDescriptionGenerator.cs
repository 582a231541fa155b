/*
 * Expands a text template by swapping fixed marker comments of the form
 * <!--***AllVariables_...***--> for generated XML Element blocks that describe driver items and
 * item groups. CreateAllVariables is the only public entry point. It passes the template string
 * through one private builder per section: device info, watchdog, identification, comm port,
 * analog part and discrete part. The analog and discrete builders delegate in turn to
 * sub-builders, each of which fills its own marker. No state is kept between calls, since every
 * method is static and works only on its argument and local strings. The builders' markers are
 * distinct and no inserted block contains a marker, so the order of the calls does not change the
 * result.
 */
using System;
using Insat.Opc;

namespace PeripheryModule
{
	/// <summary>
	/// Stateless holder for the static generators; creating an instance is not needed to call
	/// CreateAllVariables.
	/// </summary>
	public class CPeripheryModuleDescriptionGenerator
	{
		/// <summary>
		/// Empty constructor; the class has no fields, so an instance carries nothing the static
		/// methods use.
		/// </summary>
		public CPeripheryModuleDescriptionGenerator()
		{

		}

		/// <summary>
		/// Returns pSrc with every known marker replaced. A marker that is missing from pSrc leaves
		/// the text unchanged, and one that occurs several times gets the block at each occurrence,
		/// because string.Replace replaces all matches. A null pSrc throws NullReferenceException
		/// on the first Replace inside CreateAllVariables_DeviceInfo.
		/// </summary>
		public static string CreateAllVariables(string pSrc)
		{
			// Each step returns a new string, and the next step works on that result; the original
			// argument string is never modified.
			pSrc = CreateAllVariables_DeviceInfo(pSrc);
			pSrc = CreateAllVariables_WatchDog(pSrc);
			pSrc = CreateAllVariables_Identification(pSrc);
			pSrc = CreateAllVariables_CommPort(pSrc);

			// The analog and discrete builders fill several markers each, so the template needs
			// the separate markers for tunes, values and their sub-sections, not a single section
			// marker.
			pSrc = CreateAllVariables_AnalogPart(pSrc);
			pSrc = CreateAllVariables_DiscretePart(pSrc);

			// The final string contains the template text plus the inserted blocks; anything
			// outside the markers is copied through as is.
			string dst = pSrc;

			return dst;
		}

		/// <summary>
		/// Builds four Int32 driver items for the communication port, all with IsWriteable
		/// defaulting to true, and puts them in place of the CommPort marker.
		/// </summary>
		private static string CreateAllVariables_CommPort(string pSrc)
		{
			string src = "";
			// Each item block has the same shape used throughout this class: an Element of
			// category DriverItem with a unique kind path, then an Interval property (TimeSpan,
			// default 00:00:00), an IsWriteable property and a ValueType property whose
			// defaultValue names the .NET type of the item. Only kind, displayName, the
			// IsWriteable default and the ValueType default differ between items.
			string src1 =
				"\t\t\t\t\t\t  <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.CommPort.NetAddress\" displayName=\"Сетевой адрес\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Int32\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src2 =
				"\t\t\t\t\t\t  <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.CommPort.BaudRate\" displayName=\"Скорость обмена (бит/сек.)\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Int32\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src3 = 
				"\t\t\t\t\t\t  <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.CommPort.RxTimeout\" displayName=\"Тайм-аут приёма (мс)\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Int32\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src4 =
				"\t\t\t\t\t\t  <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.CommPort.ProtocolType\" displayName=\"Тип протокола\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Int32\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" +
				"\t\t\t\t\t</Element>\r\n";
			
			// The blocks are joined in the order src1 to src4, so the items appear in the output
			// as NetAddress, BaudRate, RxTimeout and then ProtocolType.
			src = src + src1 + src2 + src3 + src4;

			// If the CommPort marker is absent, the four blocks are built and then dropped, and
			// the returned text equals the input.
			pSrc = pSrc.Replace("<!--***AllVariables_CommPort***-->", src);

			string dst = pSrc;

			return dst;
		}

		/// <summary>
		/// Emits 17 fixed device-info items (src2 through src18) into the DeviceInfo marker. All of
		/// them default IsWriteable to false except ResetStartupStatus. Their value types fall into
		/// three runs: String for the identity fields, Boolean for the flag fields and UInt16 for
		/// the status fields.
		/// </summary>
		private static string CreateAllVariables_DeviceInfo(string pSrc)
		{
			string src = "";
			
			// The leading tabs differ between blocks in this file. They are whitespace between XML
			// tags and do not change which elements the text defines.
			string src2 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.DeviceType\" displayName=\"Тип прибора\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src3 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.SoftwareVersion\" displayName=\"Прогр. версия\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src4 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.HardwareVersion\" displayName=\"Апп. версия\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src5 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.ByteOrder\" displayName=\"Порядок байт\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src6 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.WordOrder\" displayName=\"Порядок слов\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src7 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.ReleaseDate\" displayName=\"Дата создания ПО\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			// From CalibrEnable through FlashWriteStatus, the ValueType default switches to
			// System.Boolean, while IsWriteable stays false.
			string src8 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.CalibrEnable\" displayName=\"Калибровка разрешена\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src9 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.JumperAccessEnable\" displayName=\"Сохр. полож. перемычек разр.\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";
			
			string src10 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.TuneAccessEnable\" displayName=\"Измен. прочих настроек разр.\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src11 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.TangoTuneAccessEnable\" displayName=\"Измен. настроек сист. модуля разр.\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";


			string src12 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.JamperConfigOk\" displayName=\"Конф. перемычек совпадает\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src13 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.FlashWriteStatus\" displayName=\"Сост. записи во flash-память\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			// DataSegmentError and the status items that follow declare System.UInt16 as their
			// value type.
			string src14 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.DataSegmentError\" displayName=\"Ошибка КС сегмента данных\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src15 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.StartupStatus\" displayName=\"Причина запуска\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src16 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.StartupErrorStatus\" displayName=\"Причина перезапуска\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			// ResetStartupStatus is the only device-info item whose IsWriteable default is true;
			// every other block in this method uses false.
			string src17 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.ResetStartupStatus\" displayName=\"Сброс причины запуска\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			string src18 =
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DeviceInfo.StatusRegister\" displayName=\"Регистр состояния\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			// The concatenation order fixes the order of items in the output; inserting a new
			// block here places it at that position inside the DeviceInfo marker.
			src = src + src2 + src3 + src4 + src5 + src6 + src7 + src8 + src9 + src10 + src11 + src12 + src13 + src14 + src15 + src16 + src17 + src18;

			// Replaces all occurrences of the DeviceInfo marker with the 17 joined blocks.
			pSrc = pSrc.Replace("<!--***AllVariables_DeviceInfo***-->", src);

			string dst = pSrc;

			return dst;
		}

		/// <summary>
		/// Inserts one writable UInt16 item, WatchDog.StartupTimeout, into the WatchDog marker.
		/// </summary>
		private static string CreateAllVariables_WatchDog(string pSrc)
		{
			string src = "";

			string src2 =
				"\t\t\t\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.WatchDog.StartupTimeout\" displayName=\"Тайм-аут перезапуска (сек.)\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			src = src + src2;

			// src starts empty, so after the append it holds only src2, the single block this
			// method produces.
			pSrc = pSrc.Replace("<!--***AllVariables_WatchDog***-->", src);

			string dst = pSrc;

			return dst;
		}

		/// <summary>
		/// Inserts one writable String item, Identification.Name, into the Identification marker.
		/// </summary>
		private static string CreateAllVariables_Identification(string pSrc)
		{
			string src = "";

			// The kind attribute follows the pattern DriverItem___AllVariables.<Section>.<Field>,
			// which keeps item kinds unique within the output.
			string src2 =
				"\t\t\t\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.Identification.Name\" displayName=\"Название\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";

			src = src + src2;

			pSrc = pSrc.Replace("<!--***AllVariables_Identification***-->", src);

			string dst = pSrc;

			return dst;
		}

		/// <summary>
		/// Fills the analog tunes marker first and the four analog value markers second. The two
		/// calls touch different markers, so swapping them gives the same text.
		/// </summary>
		private static string CreateAllVariables_AnalogPart(string pSrc)
		{
			// Replaces the AnalogPart_Tunes marker with 32 channel Type items.
			pSrc = CreateAllVariables_AnalogPart_Tunes(pSrc);
			pSrc = CreateAllVariables_AnalogPart_Values(pSrc);

			string dst = pSrc;

			return dst;
		}

		/// <summary>
		/// Builds the Type item for analog channel index no (0 to 31). The kind number is always no
		/// + 1. The display name uses a prefix and a number that restarts in each range: 0..15
		/// gives I1..I16, 16..23 gives i1..i8 and 24..31 gives F1..F8. Any other index returns an
		/// empty string, so a caller looping past 31 adds nothing.
		/// </summary>
		private static string CreateAllVariables_AnalogPart_TunesOne(
			int no)
		{
			// Template with two placeholders: ###NO### in the kind path and ###NAME### as the
			// display name. The item is read-only (IsWriteable false) with a String value type.
			string src = 
				"\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.AnalogPart.Tunes.###NO###.Type\" displayName=\"###NAME###\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t</Property>\r\n" + 
				"\t\t\t\t\t</Element>\r\n";
                
			// Both strings start empty. The else branch returns before they are used, so they only
			// reach the Replace calls once a range has matched.
			string num = "";
			string name = "";

			// Example: no = 5 lands here, giving num "6" and name "I6". The subtraction of zero
			// keeps this branch in the same shape as the other two.
			if (no >= 0 &&
				no <= 15)
			{
				num = string.Format("{0}", no + 1);
				no = no - 0;
				name = string.Format("I{0}", no + 1);
			}
			else if (no >= 16 &&
				no <= 23)
			{
				// Example: no = 20 gives num "21". It then becomes 20 - 16 = 4, so the name is
				// "i5". The kind number stays global while the display number is local to the
				// range.
				num = string.Format("{0}", no + 1);
				no = no - 16;
				name = string.Format("i{0}", no + 1);
			}
			else if (no >= 24 &&
				no <= 31)
			{
				// Example: no = 27 gives num "28". After 27 - 24 = 3, the name is "F4".
				num = string.Format("{0}", no + 1);
				no = no - 24;
				name = string.Format("F{0}", no + 1);
			}
			else
				return "";

			// Because string.Replace swaps every occurrence, a placeholder used twice in the
			// template would be filled at both places. Here each placeholder appears once.
			src = src.Replace("###NO###",
				num);
			src = src.Replace("###NAME###",
				name);

			string dst = src;

			return dst;
		}
		
		/// <summary>
		/// Concatenates the blocks for indices 0 to 31 and puts them in place of the
		/// AnalogPart_Tunes marker.
		/// </summary>
		private static string CreateAllVariables_AnalogPart_Tunes(string pSrc)
		{
			string src = "";

			// The bound 32 matches the upper edge handled by TunesOne, so every iteration yields a
			// non-empty block: 16 I, 8 i and 8 F channels.
			for(int i = 0; i < 32; ++i)
			{
				src = src +
					CreateAllVariables_AnalogPart_TunesOne(i);
			}

			pSrc = pSrc.Replace("<!--***AllVariables_AnalogPart_Tunes***-->", src);

			string dst = pSrc;

			return dst;
		}

		/// <summary>
		/// Returns the XML for the FirstValues section without touching any template. An I/R/i
		/// group holds 24 Single items. It is followed by an F/N group that contains 8 subgroups,
		/// each with four frequency and count items. Every opened group Element is closed
		/// explicitly, so the result is balanced.
		/// </summary>
		private static string CreateAllVariables_AnalogPart_Values_FirstValues()
		{
			string src0 = "";

			// Opening tag of the I/R/i group; its closing tag is appended after the 24-item loop.
			string src1 =
				"<Element category=\"Group\" kind=\"Group___AllVariables.AnalogPart.FirstValues.IR\" displayName=\"I/R/i\">\r\n";

			string src2 =
				"<Element category=\"Group\" kind=\"Group___AllVariables.AnalogPart.FirstValues.FN\" displayName=\"F/N\">\r\n";

			// Per-channel subgroup header. ###NO### sets the kind suffix and ###GROUP_NAME### sets
			// the display name.
			string src3 =
				"<Element category=\"Group\" kind=\"Group___AllVariables.AnalogPart.FirstValues.FN.FN.###NO###\" displayName=\"###GROUP_NAME###\">\r\n";

			// Item template shared by both groups. ###NO### and ###TYPE### together form the kind,
			// for example FirstValues.3.ValueI or FirstValues.3.ValueFvirt. The I/R/i items and
			// the F/N items both use numbers from 1, so only the ###TYPE### suffix keeps their
			// kinds apart.
			string src4 =
				"<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.AnalogPart.FirstValues.###NO###.Value###TYPE###\" displayName=\"###TEXT_NAME###\" isArchive=\"false\">\r\n" +
				"\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t</Property>\r\n" + 
				"\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t</Property>\r\n" + 
				"\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t</Property>\t\r\n" + 
				"</Element>\r\n";

			// src0 begins with the unclosed I/R/i group, and the loop below appends its children.
			src0 = src0 + src1;

			// 24 items: indices 0..15 are the I/R channels and 16..23 are the i channels.
			for(int i = 0; i < 24; ++i)
			{
				// Strings are immutable and Replace returns a new string, so the src4 template
				// stays intact with its placeholders for the next iteration.
				string src = string.Copy(src4);
				// no first serves as the kind number (i + 1) and is then reused for the display
				// text.
				string no = string.Format("{0}", i+1);
				src = src.Replace(
					"###NO###",
					no
					);

				if(i >= 0 &&
					i < 16)
				{
					no = string.Format("I{0}(мА)/R{1}(Ом)", i+1, (i/2)+1);
				}
				else if(i >= 16 &&
					i < 24)
				{
					// Example: i = 18 gives "i3(мА)", because 18 - 16 + 1 = 3.
					no = string.Format("i{0}(мА)", i-16+1);
				}

				src = src.Replace(
					"###TEXT_NAME###",
					no
					);

				// Every I/R/i item gets the suffix "I", giving kinds such as FirstValues.7.ValueI,
				// and a Single value type.
				src = src.Replace(
					"###TYPE###",
					"I"
					);
				src = src.Replace(
					"###SYS_VALUE_TYPE###",
					"System.Single"
					);

				src0 = src0 + src;
			}

			// Closes the I/R/i group before the F/N group opens, so the two groups are siblings
			// rather than nested.
			src0 = src0 + 
				"</Element>\r\n";

			src0 = src0 + 
				src2;

			// Eight frequency channels. Each iteration opens a subgroup, appends four items and
			// closes the subgroup.
			for(int i = 0; i < 8; ++i)
			{
				string src = string.Copy(src3);
				// Example: i = 2 gives the subgroup name "F3/N3" and the kind
				// Group___AllVariables.AnalogPart.FirstValues.FN.FN.3.
				string group_name = string.Format("F{0}/N{1}", i + 1, i + 1);
				src = src.Replace(
					"###GROUP_NAME###",
					group_name
					);
				string no = string.Format("{0}", i+1);
				src = src.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src;

				// j selects one of four measurements for channel i + 1. The order F, Fmoment,
				// Fvirt, N sets the order of the items inside the subgroup.
				for(int j = 0; j < 4; ++j)
				{

					string src_00 = string.Copy(src4);
					string num = string.Format("{0}", i+1);
					src_00 = src_00.Replace(
						"###NO###",
						num
						);

					// The switch fills all three remaining placeholders. A j outside 0..3 would
					// leave them unfilled, but the loop bound keeps j in range.
					switch(j)
					{
					// Case 0 produces kind FirstValues.<n>.ValueF with a Single value.
					case 0:
						src_00 = src_00.Replace(
							"###TEXT_NAME###",
							"F(Гц)"
							);
						src_00 = src_00.Replace(
							"###TYPE###",
							"F"
							);
						src_00 = src_00.Replace(
							"###SYS_VALUE_TYPE###",
							"System.Single"
							);
						break;
					// Case 1 produces kind FirstValues.<n>.ValueFmoment with a Single value.
					case 1:
						src_00 = src_00.Replace(
							"###TEXT_NAME###",
							"Fмгн.(Гц)"
							);
						src_00 = src_00.Replace(
							"###TYPE###",
							"Fmoment"
							);
						src_00 = src_00.Replace(
							"###SYS_VALUE_TYPE###",
							"System.Single"
							);
						break;
					// Case 2 produces kind FirstValues.<n>.ValueFvirt with a Single value.
					case 2:
						src_00 = src_00.Replace(
							"###TEXT_NAME###",
							"Fвирт.(Гц)"
							);
						src_00 = src_00.Replace(
							"###TYPE###",
							"Fvirt"
							);
						src_00 = src_00.Replace(
							"###SYS_VALUE_TYPE###",
							"System.Single"
							);
						break;
					// Case 3 produces kind FirstValues.<n>.ValueN. This is the only F/N item typed
					// UInt32, since it holds a count rather than a frequency.
					case 3:
						src_00 = src_00.Replace(
							"###TEXT_NAME###",
							"N(имп.)"
							);
						src_00 = src_00.Replace(
							"###TYPE###",
							"N"
							);
						src_00 = src_00.Replace(
							"###SYS_VALUE_TYPE###",
							"System.UInt32"
							);
						break;
					}

					src0 = src0 + src_00;
				}

				// Closes the current F/N subgroup after its four items.
				src0 = src0 + 
					"</Element>\r\n";
			}

			// Closes the outer F/N group opened with src2, which balances the last open Element.
			src0 = src0 + 
				"</Element>\r\n";

			string dst = src0;

			return dst;
		}

		/// <summary>
		/// Mirrors FirstValues under the TechValues kind prefix, with one difference in the I/R/i
		/// group. Those 24 items use the suffix ADC, have UInt32 value types and carry display
		/// names without units. The F/N part is built the same way as in FirstValues, with eight
		/// subgroups of four items each.
		/// </summary>
		private static string CreateAllVariables_AnalogPart_Values_TechValues()
		{
			string src0 = "";

			string src1 =
				"<Element category=\"Group\" kind=\"Group___AllVariables.AnalogPart.TechValues.IR\" displayName=\"I/R/i\">\r\n";

			string src2 =
				"<Element category=\"Group\" kind=\"Group___AllVariables.AnalogPart.TechValues.FN\" displayName=\"F/N\">\r\n";

			string src3 =
				"<Element category=\"Group\" kind=\"Group___AllVariables.AnalogPart.TechValues.FN.FN.###NO###\" displayName=\"###GROUP_NAME###\">\r\n";

			string src4 =
				"<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.AnalogPart.TechValues.###NO###.Value###TYPE###\" displayName=\"###TEXT_NAME###\" isArchive=\"false\">\r\n" +
				"\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t</Property>\r\n" + 
				"\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t</Property>\r\n" + 
				"\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t</Property>\t\r\n" + 
				"</Element>\r\n";

			src0 = src0 + src1;

			// Same index ranges as FirstValues: 0..15 are I/R channels and 16..23 are i channels.
			for(int i = 0; i < 24; ++i)
			{
				string src = string.Copy(src4);
				string no = string.Format("{0}", i+1);
				src = src.Replace(
					"###NO###",
					no
					);

				if(i >= 0 &&
					i < 16)
				{
					// Example: i = 9 gives "I10/R5", because 9/2 is 4 and 4 + 1 = 5.
					no = string.Format("I{0}/R{1}", i+1, (i/2)+1);
				}
				else if(i >= 16 &&
					i < 24)
				{
					no = string.Format("i{0}", i-16+1);
				}

				src = src.Replace(
					"###TEXT_NAME###",
					no
					);

				// The ADC suffix gives kinds such as TechValues.10.ValueADC, and each one is
				// declared UInt32.
				src = src.Replace(
					"###TYPE###",
					"ADC"
					);
				src = src.Replace(
					"###SYS_VALUE_TYPE###",
					"System.UInt32"
					);

				src0 = src0 + src;
			}

			// Closes the I/R/i group so that the F/N group becomes its sibling.
			src0 = src0 + 
				"</Element>\r\n";

			src0 = src0 + 
				src2;

			// Eight subgroups whose kinds lie under TechValues.FN.FN.<n>. Each holds the ValueF,
			// ValueFmoment, ValueFvirt and ValueN items.
			for(int i = 0; i < 8; ++i)
			{
				string src = string.Copy(src3);
				string group_name = string.Format("F{0}/N{1}", i + 1, i + 1);
				src = src.Replace(
					"###GROUP_NAME###",
					group_name
					);
				string no = string.Format("{0}", i+1);
				src = src.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src;

				for(int j = 0; j < 4; ++j)
				{

					string src_00 = string.Copy(src4);
					string num = string.Format("{0}", i+1);
					src_00 = src_00.Replace(
						"###NO###",
						num
						);

					switch(j)
					{
					case 0:
						src_00 = src_00.Replace(
							"###TEXT_NAME###",
							"F(Гц)"
							);
						src_00 = src_00.Replace(
							"###TYPE###",
							"F"
							);
						src_00 = src_00.Replace(
							"###SYS_VALUE_TYPE###",
							"System.Single"
							);
						break;
					case 1:
						src_00 = src_00.Replace(
							"###TEXT_NAME###",
							"Fмгн.(Гц)"
							);
						src_00 = src_00.Replace(
							"###TYPE###",
							"Fmoment"
							);
						src_00 = src_00.Replace(
							"###SYS_VALUE_TYPE###",
							"System.Single"
							);
						break;
					case 2:
						src_00 = src_00.Replace(
							"###TEXT_NAME###",
							"Fвирт.(Гц)"
							);
						src_00 = src_00.Replace(
							"###TYPE###",
							"Fvirt"
							);
						src_00 = src_00.Replace(
							"###SYS_VALUE_TYPE###",
							"System.Single"
							);
						break;
					case 3:
						src_00 = src_00.Replace(
							"###TEXT_NAME###",
							"N(имп.)"
							);
						src_00 = src_00.Replace(
							"###TYPE###",
							"N"
							);
						src_00 = src_00.Replace(
							"###SYS_VALUE_TYPE###",
							"System.UInt32"
							);
						break;
					}

					src0 = src0 + src_00;
				}

				src0 = src0 + 
					"</Element>\r\n";
			}

			src0 = src0 + 
				"</Element>\r\n";

			string dst = src0;

			return dst;
		}

		/// <summary>
		/// Builds the Ns section. The I/R/i group holds 24 Byte items with the suffix NS_IR. The
		/// F/N group holds 8 Byte items with the suffix NS_FN placed directly inside it, with no
		/// per-channel subgroups, unlike the other value sections.
		/// </summary>
		private static string CreateAllVariables_AnalogPart_Values_Ns()
		{
			// i is declared once at method scope because both loops below reuse it.
			int i;
			string src0 = "";
			string dst;


			// The ###NO###, ###TYPE###, ###TEXT_NAME### and ###SYS_VALUE_TYPE### placeholders are
			// filled in each loop, for example to give the kind Ns.4.ValueNS_IR.
			string src =
				"<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.AnalogPart.Ns.###NO###.Value###TYPE###\" displayName=\"###TEXT_NAME###\" isArchive=\"false\">\r\n" +
				"\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" +
				"\t\t<Type valueType=\"System.TimeSpan\" />\r\n" +
				"\t</Property>\r\n" +
				"\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" +
				"\t\t<Type valueType=\"System.Boolean\" />\r\n" +
				"\t</Property>\r\n" +

				"\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" +
				"\t\t<Type valueType=\"System.String\" />\r\n" +
				"\t</Property>\t\r\n" +
				"</Element>\r\n";

			string src1 =
				"<Element category=\"Group\" kind=\"Group___AllVariables.AnalogPart.Ns.IR\" displayName=\"I/R/i\">\r\n";

			string src2 =
				"<Element category=\"Group\" kind=\"Group___AllVariables.AnalogPart.Ns.FN\" displayName=\"F/N\">\r\n";

			// Opens the I/R/i group; it is closed after the first loop.
			src0 = src0 + src1;

			// 24 items indexed 0..23, split into I/R channels and i channels in the same way as
			// the other analog sections.
			for(i = 0;
				i < 24;++i)
			{
				string src00 = string.Copy(src);
				string num = string.Format("{0}", i+1);
				src00 = src00.Replace(
					"###NO###",
					num
					);

				// Example: i = 0 gives "I1/R1" and i = 23 gives "i8".
				if(i >= 0 &&
					i < 16)
				{
					num = string.Format("I{0}/R{1}", i+1, (i/2)+1);
				}
				else if(i >= 16 &&
					i < 24)
				{
					num = string.Format("i{0}", i-16+1);
				}

				src00 = src00.Replace(
					"###TEXT_NAME###",
					num
					);

				// Every I/R/i status item is declared as System.Byte.
				src00 = src00.Replace(
					"###TYPE###",
					"NS_IR"
					);
				src00 = src00.Replace(
					"###SYS_VALUE_TYPE###",
					"System.Byte"
					);

				src0 = src0 + src00;
			}

			src0 = src0 + 
				"</Element>\r\n";

			src0 = src0 + 
				src2;

			// Eight F/N status items appended straight into the F/N group, so that group holds
			// eight items rather than eight subgroups.
			for(i = 0;
				i < 8;++i)
			{
				string src3 = "";

				src3 = string.Copy(src);
				string num = string.Format("{0}", i+1);
				src3 = src3.Replace(
					"###NO###",
					num
					);

					// Example: i = 7 gives the display name "F8/N8" and the kind Ns.8.ValueNS_FN.
					num = string.Format("F{0}/N{1}", i+1, i+1);

					src3 = src3.Replace(
						"###TEXT_NAME###",
						num
						);

					src3 = src3.Replace(
						"###TYPE###",
						"NS_FN"
						);
					src3 = src3.Replace(
						"###SYS_VALUE_TYPE###",
						"System.Byte"
						);

				src0 = src0 + src3;
			}

			// Closes the F/N group and balances the last open Element.
			src0 = src0 + 
				"</Element>\r\n";

			dst = src0;

			return dst;
		}

		/// <summary>
		/// Generates the four analog value sections and puts each into its own marker: TechValues,
		/// FirstValues, Ns and SecondValues. Each generator runs even when its marker is absent, in
		/// which case its output is discarded.
		/// </summary>
		private static string CreateAllVariables_AnalogPart_Values(string pSrc)
		{
			string src0 = null;
			string src1 = null;
			string src2 = null;
			string src3 = null;

			// Each generator takes no input and builds only a fragment, so the template is touched
			// solely by the Replace that follows.
			src0 = CreateAllVariables_AnalogPart_Values_TechValues();

			pSrc = pSrc.Replace(
				"<!--***AllVariables_AnalogPart_Values_TechValues***-->", 
				src0);

			src1 = CreateAllVariables_AnalogPart_Values_FirstValues();

			pSrc = pSrc.Replace(
				"<!--***AllVariables_AnalogPart_Values_FirstValues***-->", 
				src1);

			
			src2 = CreateAllVariables_AnalogPart_Values_Ns();

			pSrc = pSrc.Replace(
				"<!--***AllVariables_AnalogPart_Values_Ns***-->", 
				src2);
			

			// SecondValues is inserted last; it uses a marker of its own and does not depend on
			// the earlier replacements.
			src3 = CreateAllVariables_AnalogPart_Values_SecondValues();

			pSrc = pSrc.Replace(
				"<!--***AllVariables_AnalogPart_Values_SecondValues***-->", 
				src3);

			string dst = pSrc;

			return dst;
		}

		/// <summary>
		/// Builds 32 numbered groups, with no enclosing group, and four items in each: Use
		/// (String), Value (Single), V (Double) and NS (UInt16). The numbers 1..32 serve as both
		/// the kind suffix and the display name of each group.
		/// </summary>
		private static string CreateAllVariables_AnalogPart_Values_SecondValues()
		{
			string src = "";

			// Group header. ###NO### and ###GROUP_NAME### both receive i + 1, so group 5 is shown
			// as "5" and has the kind Group___AllVariables.AnalogPart.SecondValues.5.
			string src2 =
				"<Element category=\"Group\" kind=\"Group___AllVariables.AnalogPart.SecondValues.###NO###\" displayName=\"###GROUP_NAME###\">\r\n";

			// Unlike the other value templates, the kind has no "Value" prefix before ###TYPE###,
			// which gives kinds such as SecondValues.5.V.
			string src4 =
				"<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.AnalogPart.SecondValues.###NO###.###TYPE###\" displayName=\"###TEXT_NAME###\" isArchive=\"false\">\r\n" +
				"\t<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t<Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t</Property>\r\n" + 
				"\t<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t<Type valueType=\"System.Boolean\" />\r\n" + 
				"\t</Property>\r\n" + 
				"\t<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t<Type valueType=\"System.String\" />\r\n" + 
				"\t</Property>\t\r\n" + 
				"</Element>\r\n";

			// One iteration per channel. Each group is opened, filled with four items and closed
			// within the same iteration, so the groups never nest.
			for(int i = 0; i < 32; ++i)
			{
				string src1 = string.Copy(src2);
				string group_name = string.Format("{0}", i + 1);
				src1 = src1.Replace(
					"###GROUP_NAME###",
					group_name
					);
				string no = string.Format("{0}", i+1);
				src1 = src1.Replace(
					"###NO###",
					no
					);

				src = src + src1;

				// j picks one of the four items. The cases run in the order Use, Value, V, NS,
				// which sets their order inside the group.
				for(int j = 0; j < 4; ++j)
				{

					string src3 = string.Copy(src4);
					string num = string.Format("{0}", i+1);
					src3 = src3.Replace(
						"###NO###",
						num
						);

					switch(j)
					{
					// The Use item is declared as a String value.
					case 0:
						src3 = src3.Replace(
							"###TEXT_NAME###",
							"Использование"
							);
						src3 = src3.Replace(
							"###TYPE###",
							"Use"
							);
						src3 = src3.Replace(
							"###SYS_VALUE_TYPE###",
							"System.String"
							);
						break;
					// A single Single-typed item per channel.
					case 1:
						src3 = src3.Replace(
							"###TEXT_NAME###",
							"T/P/dP/G/Pб"
							);
						src3 = src3.Replace(
							"###TYPE###",
							"Value"
							);
						src3 = src3.Replace(
							"###SYS_VALUE_TYPE###",
							"System.Single"
							);
						break;
					// The V item is declared Double, the only Double in this class.
					case 2:
						src3 = src3.Replace(
							"###TEXT_NAME###",
							"V"
							);
						src3 = src3.Replace(
							"###TYPE###",
							"V"
							);
						src3 = src3.Replace(
							"###SYS_VALUE_TYPE###",
							"System.Double"
							);
						break;
					// The NS item of each SecondValues group is UInt16, whereas the Ns section
					// uses Byte.
					case 3:
						src3 = src3.Replace(
							"###TEXT_NAME###",
							"НС"
							);
						src3 = src3.Replace(
							"###TYPE###",
							"NS"
							);
						src3 = src3.Replace(
							"###SYS_VALUE_TYPE###",
							"System.UInt16"
							);
						break;
					}

					src = src + src3;
				}

				// Closes the channel group opened before the inner loop.
				src = src + 
					"</Element>\r\n";
			}

			string dst = src;

			return dst;
		}

		/// <summary>
		/// Fills four discrete value markers: Inputs, Outputs, Shim and a fixed CommandToWrite
		/// item. Each generator runs whether or not its marker is present.
		/// </summary>
		private static string CreateAllVariables_DiscretePart_Values(string pSrc)
		{
			string src0 = null;
			string src1 = null;
			string src2 = null;
			string src3 = null;

			// The three generated fragments do not contain any markers, so the later Replace calls
			// cannot match text inserted by the earlier ones.
			src0 = CreateAllVariables_DiscretePart_Values_Inputs();

			pSrc = pSrc.Replace(
				"<!--***AllVariables_DiscretePart_Values_Inputs***-->", 
				src0);

			src1 = CreateAllVariables_DiscretePart_Values_Outputs();

			pSrc = pSrc.Replace(
				"<!--***AllVariables_DiscretePart_Values_Outputs***-->", 
				src1);

			src2 = CreateAllVariables_DiscretePart_Values_Shim();

			pSrc = pSrc.Replace(
				"<!--***AllVariables_DiscretePart_Values_Shim***-->", 
				src2);

			// A single fixed writable Boolean item. Its kind lies under Outputs.1 but it goes into
			// a marker of its own rather than inside the Outputs groups.
			src3 = 
				"\t\t\t\t\t  <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.1.CommandToWrite\" displayName=\"Каманда: выполнить\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t\t  <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t\t  <Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t\t  </Property>\r\n" + 
				"\t\t\t\t\t  <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t  <Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t\t  </Property>\r\n" + 
				"\t\t\t\t\t  <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t\t  <Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t\t  </Property>\r\n" + 
				"\t\t\t\t\t  </Element>\r\n";

			// If the template lacks this marker, the CommandToWrite item is left out of the
			// output.
			pSrc = pSrc.Replace(
				"<!--***AllVariables_DiscretePart_Values_CommandToWrite***-->", 
				src3);

			string dst = pSrc;

			return dst;
		}

		/// <summary>
		/// Builds 36 input groups, each numbered 1..36, with four items. State is a read-only
		/// Boolean. Trigger and ResetTrigger are writable Booleans. TimeoutBounce is a writable
		/// UInt16.
		/// </summary>
		private static string CreateAllVariables_DiscretePart_Values_Inputs()
		{
			string src0 = "";
			string src;

			// The bound 36 sets the number of discrete inputs; changing it adds or removes whole
			// groups.
			for(int i = 0; i < 36; ++i)
			{
				string no = "";
				string name1 = "";

				no = string.Format("{0}", i+1);
				name1 = string.Format("{0}", i+1);

				// ###NO### appears twice in this header, and Replace fills both occurrences. The
				// group's kind suffix and its display name are therefore the same number.
				src = 
					"<Element category=\"Group\" kind=\"Group___AllVariables.DiscretePart.Values.Inputs.###NO###\" displayName=\"###NO###\">\r\n";
				src = src.Replace(
					"###NO###",
					no
					);
				// The header contains no ###NAME### placeholder, so this Replace returns the
				// string unchanged.
				src = src.Replace(
					"###NAME###",
					name1
					);

				src0 = src0 + src;

				// State is the only input item with IsWriteable false.
				string src_01 = 
					"\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Inputs.###NO###.State\" displayName=\"Состояние\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_01 = src_01.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_01;

				// The Trigger and ResetTrigger blocks differ only in their kind suffix and display
				// name; both are writable Booleans.
				string src_02 =
					"\t\t\t\t\t\t\t <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Inputs.###NO###.Trigger\" displayName=\"Тип: защелка\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_02 = src_02.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_02;

				string src_03 =
					"\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Inputs.###NO###.ResetTrigger\" displayName=\"Сброс защелки\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_03 = src_03.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_03;

				// TimeoutBounce is the input group's only UInt16 item.
				string src_04 =
					"\t\t\t\t\t\t\t\t<Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Inputs.###NO###.TimeoutBounce\" displayName=\"Время антидребезга (мс)\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_04 = src_04.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_04;

				// Closes the input group after its four items, keeping each input's items inside
				// its own group.
				src0 = src0 + 
					"</Element>\r\n";
			}

			string dst = src0;

			return dst;
		}

		/// <summary>
		/// Builds 36 output groups with 13 items each. The two read-only items come first:
		/// CurrentState (Boolean) and RudimentTimeout (UInt16). They are followed by eleven
		/// writable items: WorkState and WorkTimeout, three pairs of linked-input number (UInt16)
		/// and required state (Boolean), then Rule, TimeoutAux and Maska.
		/// </summary>
		private static string CreateAllVariables_DiscretePart_Values_Outputs()
		{
			string src0 = "";
			string src;

			// 36 output groups, matching the number of inputs built in Inputs.
			for(int i = 0; i < 36; ++i)
			{
				string no = "";
				string name1 = "";

				no = string.Format("{0}", i+1);
				name1 = string.Format("{0}", i+1);

				src = 
					"<Element category=\"Group\" kind=\"Group___AllVariables.DiscretePart.Values.Outputs.###NO###\" displayName=\"###NO###\">\r\n";
				src = src.Replace(
					"###NO###",
					no
					);
				src = src.Replace(
					"###NAME###",
					name1
					);

				src0 = src0 + src;

				// CurrentState and RudimentTimeout are the output group's two items with
				// IsWriteable false.
				string src_01 =
					"\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.###NO###.CurrentState\" displayName=\"_Текущее состояние\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_01 = src_01.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_01;

				string src_02 =
					"\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.###NO###.RudimentTimeout\" displayName=\"_Оставшийся тайм-аут/К (мс)\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_02 = src_02.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_02;

				// WorkState is the first writable item in the group; every block after it also
				// defaults IsWriteable to true.
				string src_03 =
					"\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.###NO###.WorkState\" displayName=\"Требуемое состояние\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_03 = src_03.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_03;

				string src_04 =
					"\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.###NO###.WorkTimeout\" displayName=\"Требуемый тайм-аут/К (мс)\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_04 = src_04.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_04;

				// The linked-input items come in three numbered pairs, InputNo_k and InputState_k
				// for k = 1..3. The number is UInt16 and the state is Boolean.
				string src_05 =
					"\t\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.###NO###.InputNo_1\" displayName=\"Cвязанный вход 1: №\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_05 = src_05.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_05;

				string src_06 =
					"\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.###NO###.InputState_1\" displayName=\"Cвязанный вход 1: требуемое сост.\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_06 = src_06.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_06;

				string src_07 =
					"\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.###NO###.InputNo_2\" displayName=\"Cвязанный вход 2: №\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_07 = src_07.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_07;

				string src_08 =
					"\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.###NO###.InputState_2\" displayName=\"Cвязанный вход 2: требуемое сост.\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_08 = src_08.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_08;

				string src_09 =
					"\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.###NO###.InputNo_3\" displayName=\"Cвязанный вход 3: №\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_09 = src_09.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_09;

				string src_10 =
					"\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.###NO###.InputState_3\" displayName=\"Cвязанный вход 3: требуемое сост.\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_10 = src_10.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_10;

				// Rule is declared Boolean. Per its display text, 0 selects OR and 1 selects AND.
				string src_11 =
					"\t\t\t\t\t\t  <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.###NO###.Rule\" displayName=\"Закон срабатывания (0-ИЛИ, 1-И)\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_11 = src_11.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_11;

				string src_12 =
					"\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.###NO###.TimeoutAux\" displayName=\"Время дожима (мс)\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_12 = src_12.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_12;

				// Maska is the last of the 13 items and is a writable Boolean.
				string src_13 =
					"\t\t\t\t\t\t  <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Outputs.###NO###.Maska\" displayName=\"Необходимость управлять\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Boolean\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				src_13 = src_13.Replace(
					"###NO###",
					no
					);

				src0 = src0 + src_13;

				// Closes the output group after all 13 items.
				src0 = src0 + 
					"</Element>\r\n";
			}

			string dst = src0;

			return dst;
		}

		/// <summary>
		/// Builds four ungrouped, writable Single items, Shim.1.Current through Shim.4.Current.
		/// ###NAME### puts the channel number into the display text as well.
		/// </summary>
		private static string CreateAllVariables_DiscretePart_Values_Shim()
		{
			string src = "";
			string name;

			// The bound 4 sets how many Shim items are produced.
			for(int i = 0; i < 4; ++i)
			{
				string no = "";
				string name1 = "";

				no = string.Format("{0}", i+1);
				name1 = string.Format("{0}", i+1);

				// The variable called name holds the whole block template here; it is rebuilt on
				// each iteration before its placeholders are replaced.
				name = 
					"\t\t\t\t\t\t\t <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Values.Shim.###NO###.Current\" displayName=\"ШИМ ###NAME###: значение тока (mA)\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.Single\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";
				name = name.Replace(
					"###NO###",
					no
					);
				// Example: i = 2 makes both the kind number and the number in the display text
				// "3".
				name = name.Replace(
					"###NAME###",
					name1
					);

				src = src + name;
			}

			string dst = src;

			return dst;
		}
		
		/// <summary>
		/// Inserts the discrete tunes first and then the four discrete value markers. All these
		/// markers are distinct, so the two calls do not interfere.
		/// </summary>
		private static string CreateAllVariables_DiscretePart(string pSrc)
		{
			pSrc = CreateAllVariables_DiscretePart_Tunes(pSrc);
			pSrc = CreateAllVariables_DiscretePart_Values(pSrc);


			string dst = pSrc;

			return dst;
		}

		/// <summary>
		/// Places two fixed writable UInt16 multipliers, TimeOuts.1.K and TimeOuts.1.N, ahead of 36
		/// read-only String channel Type items. All of them go into the DiscretePart_Tunes marker.
		/// </summary>
		private static string CreateAllVariables_DiscretePart_Tunes(string pSrc)
		{
			string src0 = "";

			string src9 =
				"\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.TimeOuts.1.K\" displayName=\"Множитель K\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t   </Property>\r\n" + 
				"\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t   </Property>\r\n" + 
				"\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t   </Property>\r\n" + 
				"\t\t\t\t   </Element>\r\n";

			string src10 =
				"\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.TimeOuts.1.N\" displayName=\"Множитель N\" isArchive=\"false\">\r\n" + 
				"\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
				"\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
				"\t\t\t\t   </Property>\r\n" + 
				"\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"true\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
				"\t\t\t\t   </Property>\r\n" + 
				"\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.UInt16\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
				"\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
				"\t\t\t\t   </Property>\r\n" + 
				"\t\t\t\t   </Element>\r\n";

			// The K and N blocks are added before the loop, so they come first in the marker's
			// content.
			src0 = src0 + src9 + src10;

			string src;

			// One Type item per discrete channel, numbered 1..36.
			for(int i = 0; i < 36; ++i)
			{
				src = 
					"\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___AllVariables.DiscretePart.Tunes.###NO###.Type\" displayName=\"###NAME###\" isArchive=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"System.String\" isReadOnly=\"true\" isRuntime=\"false\">\r\n" + 
					"\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n" + 
					"\t\t\t\t\t\t   </Property>\r\n" + 
					"\t\t\t\t\t\t   </Element>\r\n";

				string num = 
					"";
				string name = "";

				num = string.Format("{0}", i+1);
				// Example: i = 0 gives the kind DiscretePart.Tunes.1.Type and the display name
				// "Канал 1".
				name = string.Format("Канал {0}", i+1);

				src = src.Replace(
					"###NO###",
					num
					);
				src = src.Replace(
					"###NAME###",
					name
					);

				src0 = src0 +
					src;
			}
			// Replaces every occurrence of the DiscretePart_Tunes marker with the two multipliers
			// followed by the 36 channel items.
			pSrc = pSrc.Replace("<!--***AllVariables_DiscretePart_Tunes***-->", src0);

			string dst = pSrc;

			return dst;
		}
	}
}
