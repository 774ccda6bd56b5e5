using System.Collections.Generic;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Класс для кодировании и декодинга сообщения согласно протоколу RFC1055
    /// </summary>
    public static class RFC1055
    {
        /// <summary>
        /// Frame delimiter; any END byte inside the payload is written as the two-byte pair ESC
        /// ESC_END so that a frame boundary is never ambiguous.
        /// </summary>
        const byte END = 0xC0;
        const byte ESC = 0xDB;
        const byte ESC_END = 0xDC;
        const byte ESC_ESC = 0xDD;

        /// <summary>
        /// Кодиирование массива байтов согласно протоколу
        /// </summary>
        /// <param name="data">Массив байтов, завернутых в пакет для отсылки</param>
        public static byte[] Encode(IReadOnlyList<byte> data)
        {
            // Each frame is opened and closed with END, so an empty input still yields the two
            // bytes END END.
            var buf = new List<byte>();
            buf.Add(END);
            for (int i = 0; i < data.Count; i++) 
            {
                switch (data[i]) 
                {
                    case END:
                        buf.Add(ESC);
                        buf.Add(ESC_END);
                        break;
                    case ESC:
                        buf.Add(ESC);
                        buf.Add(ESC_ESC);
                        break;
                    default:
                        buf.Add(data[i]);
                        break;
                }
            }
            buf.Add(END);

            return buf.ToArray();
        }

        /// <summary>
        /// Декодирование массива байтов согласно протоколу
        /// </summary>
        /// <param name="data">Входной массив</param>
        /// <param name="count">Размер входного массива</param>
        /// <param name="bytesProcessed">Выходной параметр - количество обработанных байтов</param>
        public static byte[] Decode(IReadOnlyList<byte> data, int count, out int bytesProcessed)
        {
            bytesProcessed = 0;
            // A null result with bytesProcessed 0 means nothing was consumed, so the caller keeps
            // its buffer unchanged.
            if (data == null || count == 0)
            {
                return null;
            }
            // пропускаем первые END символы
            int ICurrentStart = 0;
            while (ICurrentStart < count && data[ICurrentStart] == END) { 
                ICurrentStart++;
            }
            // Leading END bytes are counted as consumed even if no complete frame follows.
            bytesProcessed = ICurrentStart;

            // теперь ищем следующий END
            int IEnd = ICurrentStart;
            while (IEnd < count && data[IEnd] != END)
            {
                IEnd++;
            }
            // With no closing END the frame is still incomplete; null is returned and only the
            // leading END bytes count as consumed, so the caller waits for more data.
            if (IEnd == count) //END не найден
            {
                return null;
            }

            var buf = new List<byte>();
            for (int i = ICurrentStart; i < IEnd; i++)
            {
                if (data[i] != ESC)
                {
                    buf.Add(data[i]);
                }
                else if (i < IEnd - 1)
                {
                    // An ESC followed by any byte other than ESC_END or ESC_ESC is dropped
                    // together with nothing added, and the following byte is then read as ordinary
                    // data.
                    switch (data[i + 1])
                    {
                        case ESC_END:
                            buf.Add(END);
                            i++;
                            break;
                        case ESC_ESC:
                            buf.Add(ESC);
                            i++;
                            break;
                    }
                }
                else // ESC является последним символом - добавляем его
                {
                    buf.Add(ESC);
                }
            }

            // The consumed count includes the closing END. For example, END 01 ESC ESC_END END
            // gives the payload 01 C0 and 5 bytes processed.
            bytesProcessed = IEnd + 1;
            return buf.ToArray();
        }
    }
}
