using System;

namespace Torleria.OPC.Generation8.Specon.Sk321RTP
{
    /// <summary>
    /// One polled command: the points it reads, how often it may run, and when it last ran.
    /// </summary>
    class ItemAttributesSK321RTPCommand
    {
        /// <summary>
        /// Набор переменных команды
        /// </summary>
        public ItemAttributesSk321RTPArray _AttributesArray;

        /// <summary>
        /// Минимальный интервал между опросами
        /// </summary>
        public TimeSpan _MinInterval;

        /// <summary>
        /// Время последнего опроса
        /// </summary>
        public DateTime _LastTime;

        /// <summary>
        /// Конструктор
        /// </summary>
        public ItemAttributesSK321RTPCommand()
        {
            _AttributesArray = new ItemAttributesSk321RTPArray();
            // Resets _LastTime to DateTime.MinValue, so any interval counts as elapsed before the
            // first poll.
            TotalClear();
        }
        
        /// <summary>
        /// Очистить
        /// </summary>
        public void Clear()
        {
            _AttributesArray.Clear();
            // Zero interval means no wait between polls.
            _MinInterval = new TimeSpan();
        }

        /// <summary>
        /// Полная очистка
        /// </summary>
        public void TotalClear()
        {
            Clear();
            _LastTime = new DateTime();
        }
    }
}
