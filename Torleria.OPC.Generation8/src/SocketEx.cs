using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Net;
using System.Threading;
using InSAT.MasterOpc.Common;


namespace Torleria.OPC.Generation8
{
    /// <summary>
    /// Wraps one UDP or TCP socket for request/response exchange with a single device: framing,
    /// checksum checks and retries live here.
    /// </summary>
    public class SocketEx
    {// класс - оболочка для работы с сокетами
        public enum TSocketProtocolType
        {
            SOCK__ASCII,
            SOCK__MODBUS_RTU,
            SOCK__MODEM,
            SOCK__DDD,
            SOCKSizeProtocol
        } // тип протокола

        public int _try_cnt = 5;
        public TSocketProtocolType _ProtocolType = TSocketProtocolType.SOCK__MODBUS_RTU; // тип протокола

        private Socket _Socket; // сам сокет
        private string _ip = ""; // ip-адрес обмена
        private int _port; // порт обмена
        private int _recieve_time = 3000; // таймаут чтения данных из сети
        private IPEndPoint _EndPoint;
        private IServices _Services; // сервисы opc-сервера
        private int _WasInited; // флаг, указывающий произвелась ли инициализсция сокета
        public bool _QuitByUser; // флаг, указывающий произвел ли пользователь "выход из сети"
        private bool _isTCP;

        public enum RetCode
        {
            fSUCCESS, // нормальное завершение обмена
            fTIMEOUT, // завершение обмена по таймауту чтения данных из сети
            fERROR, // завершение обмена по ошибке
            fUSER_BREAK, // завершение обмена по причине желания пользователя
            fBAD_CRC // неправильная контрольная сумма
        } // перечеслимый тип, представляющий результаты операций сокета

        public SocketEx(IServices Services)
        {// конструктор
            _Services = Services;
        }

        /// <summary>
        /// The finalizer closes the socket if InitSocket succeeded; CloseSocket does nothing when
        /// _WasInited is 0.
        /// </summary>
        ~SocketEx()
        {// деструктор
            try
            {
                CloseSocket();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns 1 on success and 0 on any failure, including a TCP connect that leaves the
        /// socket unconnected; failures are logged, not thrown.
        /// </summary>
        public int InitSocket(string ip, int port, int recieve_time, int try_cnt, bool isTCP, int SrcIPPort)
        {// инициализирует сокет
            int sockErr = 0; // признак произошла ли ошибка при инициализации сокета

            try
            {
                _isTCP = isTCP;
                _ip = ip; // копируем ip-адрес обмена
                _port = port; // копируем порт обмена
                _recieve_time = recieve_time; // копируем таймаут чтения данных из сети
                _try_cnt = try_cnt; // копируем количество попыток связи

                _EndPoint = new IPEndPoint(IPAddress.Parse(ip), port); // создаем конечную точку

                if (isTCP)
                    _Socket = new Socket(_EndPoint.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp); // создаем сокет
                else
                    _Socket = new Socket(_EndPoint.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp); // создаем сокет

                // From here on the socket exists, so the catch block knows it must close it.
                sockErr = 1;

                // выставляем опции сокета: таймау чтения данных по UDP = 1 миллисекунда
                _Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1);

                _QuitByUser = false; // обнуляем флаг, указывающий произвел ли пользователь "выход из сети"
                if (isTCP)
                {
                    // For TCP a bind failure on the requested local port is only logged, and the
                    // connect still goes ahead from a port the system picks.
                    if (SrcIPPort != 0)
                    {
                        try
                        {
                            IPEndPoint LocEndPoint = new IPEndPoint(IPAddress.Any, SrcIPPort);
                            _Socket.Bind(LocEndPoint);
                        }
                        catch (Exception ex)
                        {
                            _Services.Logger.AddMessage("Ошибка при инициализации сокета: " + ex.Message);
                        }
                    }
                    _Socket.Connect(_EndPoint);
                    if (_Socket.Connected == false) return 0;
                }
                else
                {
                    // For UDP the local port defaults to the remote port when no source port is
                    // given.
                    IPEndPoint LocEndPoint = new IPEndPoint(IPAddress.Any, (SrcIPPort == 0 ? port : SrcIPPort));
                    _Socket.Bind(LocEndPoint);
                }

                _WasInited = 1;

                return 1; // если при инициализации сокета ошибки не возникло, то возвращаем 1
            }
            catch (Exception e)
            {
                if (sockErr > 0)
                    _Socket.Close(); // выполняем закрытия сокета

                _Services.Logger.AddMessage("Ошибка при инициализации сокета: " + e.Message);
                return 0; // если при инициализации сокета возникла ошибка, то возвращаем 0
            }
        }

        public void CloseSocket()
        {// закрывает сокет
            if (_WasInited > 0)
            {
                if (_isTCP && _Socket.Connected)
                {
                    // Shutdown comes before Close so the TCP peer sees an orderly disconnect; a
                    // socket the peer has dropped is only closed (Shutdown would throw).
                    _Socket.Shutdown(SocketShutdown.Both);
                    Thread.Sleep(10);
                }
                _Socket.Close();
                if (_isTCP && _Socket.Connected)
                {
                    _Services.Logger.AddMessage("Ошибка выполнения SocketEx::CloseSocket(!): " + Convert.ToString(Marshal.GetLastWin32Error()));
                }
                _WasInited = 0; // выставляем флаг, указывающий произвелась ли инициализсция сокета
            }
        }

        /// <summary>
        /// Drains one pending datagram before a new request so a late reply to an earlier request
        /// is not taken as the answer to this one.
        /// </summary>
        private void ControlReadSocket()
        {// сброс буфера сокета перед отправкой сообщения
            if (_Socket.Available == 0) return;

            try
            {
                IPEndPoint ip = new IPEndPoint(_EndPoint.Address, _port); // объект класса, представлящий сетевую конечную точку (распределение IP-адреса и порта)
                EndPoint ep = ip; // объект класса, представляющий сетевой адрес
                Byte[] buffer = new Byte[3000]; // буфер для чтения информации с сокета
                _Socket.ReceiveFrom(buffer, ref ep); // выполняем чтение
            }
            catch (SocketException se)
            {
                // 10060 is the timeout code, expected here because of the 1 ms receive timeout.
                if (se.ErrorCode != 10060) // если произошла какая-нибудь ошибка, отличная от нормального завершения сокета по таймауту, то выводим ошибку в лог
                {
                    _Services.Logger.AddMessage("Ошибка выполнения SocketEx::ControlReadSocket(!): " + se.Message);
                }
            }
            catch (Exception e)
            {
                if (!_QuitByUser) // если завершение обмена было выполнено не по причине желания оператора, то выводим ошибку в лог
                {
                    _Services.Logger.AddMessage("Ошибка выполнения SocketEx::ControlReadSocket(!): " + e.Message);
                }
            }
        }

        private RetCode Send(byte[] out_buffer)
        {// отправляет сообщение в сокет
            try
            {
                string s = "";

                // сброс буфера сокета перед отправкой сообщения
                ControlReadSocket();

                if (_isTCP)
                {
                    s = string.Format("Send {0} bytes on TCP {1}:{2}", out_buffer.GetLength(0), _ip, _port);
                }
                else
                {
                    s = string.Format("Send {0} bytes on UDP {1}:{2}", out_buffer.GetLength(0), _ip, _port);
                }
                _Services.Logger.AddFrame(out_buffer, FrameKind.fkRequest, s);

                // ASCII frames are about twice as long as binary, so over UDP they are sent in
                // pieces of at most 1472 bytes. For example, a 3000-byte frame goes out as 1472,
                // 1472 and 56 bytes.
                if ((!_isTCP) && (_ProtocolType == TSocketProtocolType.SOCK__ASCII))
                {
                    // Порезать данные и отправить несколькими пакетами
                    int k = 0;
                    while (k < out_buffer.GetLength(0))
                    {
                        int send_len = (out_buffer.GetLength(0) - k) > 1472 ? 1472 : out_buffer.GetLength(0) - k;
                        byte[] buf = new byte[send_len];
                        Array.Copy(out_buffer, k, buf, 0, send_len);
                        _Socket.SendTo(buf, _EndPoint); // отправляем сообщение в сокет
                        k += send_len;
                    }
                }
                else
                {
                    _Socket.SendTo(out_buffer, _EndPoint); // отправляем сообщение в сокет
                }

                return RetCode.fSUCCESS; // если отправлка прошла без ошибок, то возвращаем 0
            }
            catch (SocketException se)
            {
                if (!_QuitByUser) // если завершение обмена было выполнено не по причине желания оператора, то выводим ошибку в лог
                {
                    _Services.Logger.AddMessage("Ошибка выполнения SocketEx::Send(!): " + se.Message);
                    return RetCode.fERROR; // если желания оператора, то возвращаем RetCode.fERROR
                }
                else
                {
                    return RetCode.fERROR;
                }
            }
            catch (Exception e)
            {
                if (!_QuitByUser) // если завершение обмена было выполнено не по причине желания оператора, то выводим ошибку в лог
                {
                    _Services.Logger.AddMessage("Ошибка выполнения SocketEx::Send(!): " + e.Message);
                    return RetCode.fERROR; // если желания оператора, то возвращаем RetCode.fERROR
                }
                else
                {
                    return RetCode.fERROR;
                }
            }
        }

        /// <summary>
        /// Collects a whole reply for the current protocol. Returns fTIMEOUT when no data arrives
        /// within _recieve_time, and fSUCCESS with in_buffer set once a frame is complete.
        /// </summary>
        private RetCode Recieve(ref byte[] in_buffer)
        {// чтение данных из сокета
            // первичная обработка
            try
            {
                IPEndPoint ip = new IPEndPoint(_EndPoint.Address, _port); // объект класса, представлящий сетевую конечную точку (распределение IP-адреса и порта)
                EndPoint ep = (EndPoint)ip; // объект класса, представляющий сетевой адрес

                // обработка прочитанных данных
                bool udp_flag = true;
                byte[] recieveBuf = new byte[3000];
                byte[] recvdata = new byte[3000];
                int recv_pos = 0;
                int recv_cnt = 0;

                DateTime dtx = DateTime.Now;
                TimeSpan timer = new TimeSpan(0, 0, 0, 0, _recieve_time);
                DateTime start_timer = DateTime.Now;
                DateTime cur_timer = DateTime.Now;

                int count_recv = 0;
                string s = "";
                byte[] buf_recieved;

                // Each pass waits up to _recieve_time for more data. The 30 s check only returns
                // if a single pass takes that long; it is not a total limit on reception.
                while (true)
                {
                    if (DateTime.Now - dtx > new TimeSpan(0, 0, 0, 0, 30000))
                    {
                        return RetCode.fTIMEOUT;
                    }
                    dtx = DateTime.Now;

                    count_recv = 0;
                    start_timer = DateTime.Now;
                    do
                    {
                        if (_Socket.Available == 0)
                        {
                            Thread.Sleep(1);
                        }
                        else
                        {
                            count_recv = _Socket.ReceiveFrom(recieveBuf, ref ep); // выполняем чтение
                            if (count_recv > 0)
                            {
                                break;
                            }
                        }
                        cur_timer = DateTime.Now;
                    } while ((cur_timer - start_timer) < timer);

                    if (count_recv > 0)
                    {
                        ip = (IPEndPoint)ep;

                        s = "";
                        if (_isTCP)
                        {
                            s = string.Format("Recieve {0} bytes on TCP {1}:{2}", count_recv, _ip, _port);
                        }
                        else
                        {
                            s = string.Format("Recieve {0} bytes on UDP {1}:{2}", count_recv, _ip, _port);
                        }
                        buf_recieved = new byte[count_recv];
                        Array.Copy(recieveBuf, 0, buf_recieved, 0, count_recv);
                        _Services.Logger.AddFrame(buf_recieved, FrameKind.fkResponse, s);

                        switch (_ProtocolType)
                        {
                            case TSocketProtocolType.SOCK__MODBUS_RTU:
                                if (udp_flag)
                                {
                                    // Parts are appended into recvdata; if the next part would
                                    // overflow 3000 bytes, the accumulation restarts from the
                                    // beginning.
                                    if ((recv_pos+count_recv) > recieveBuf.Length)
                                    {
                                        recv_pos = 0;
                                    }
                                    Array.Copy(recieveBuf, 0, recvdata, recv_pos, count_recv);
                                    recv_pos += count_recv;

                                    // In RTU mode the frame end is found by CRC: when the last two
                                    // bytes match the CRC of all bytes before them, the frame is
                                    // treated as complete. Otherwise the loop waits for more
                                    // parts.
                                    if (recv_pos < 2)
                                    {
                                        // Сообщение приняли неполным, нужно принимать дальше
                                        continue;
                                    }
                                    ushort checksum = Service.Crc16(recvdata, (ulong)recv_pos - 2);
                                    ushort received_checksum = BitConverter.ToUInt16(recvdata, recv_pos - 2);
                                    if (checksum != received_checksum)
                                    {
                                        // Сообщение приняли неполным, нужно принимать дальше
                                        continue;
                                    }
                                    else
                                    {
                                        //в UART принято count_recv байт данных...
                                        count_recv = recv_pos;
                                        in_buffer = new byte[count_recv];
                                        Array.Copy(recvdata, 0, in_buffer, 0, count_recv);
                                        return RetCode.fSUCCESS;
                                    }
                                }
                                else
                                {
                                    in_buffer = new byte[count_recv];
                                    Array.Copy(recieveBuf, 0, in_buffer, 0, count_recv);
                                    return RetCode.fSUCCESS;
                                }
                            case TSocketProtocolType.SOCK__ASCII:
                                int b = 0; // вспомогательный счетчик
                                int j = 0; // вспомогательный счетчик
                                // recv_cnt is the ASCII parser state: 0 looks for ':', 1 collects
                                // hex characters until LF, 2 means a complete frame.
                                if (recv_cnt == 0)
                                {
                                    recv_pos = 0;
                                }
                                Array.Copy(recieveBuf, 0, recvdata, recv_pos, count_recv);
                                recv_pos += count_recv;
                                j = 0;
                                byte[] buf = new byte[3000]; // вспомогательный буфер
                                b = 0;
                                // цикл от нуля до количества прочитанных с последовательного порта символов recv_pos
                                while (b < recv_pos)
                                {
                                    // если количество принятых байт не равнно 1 или переменная b больше нуля
                                    if ((recv_cnt != 1) || (b != 0))
                                    {
                                        switch (recv_cnt)
                                        {
                                            // если в переменной recv_cnt содержится 0
                                            case 0:
                                                // если очередной принятый байт равен символу ":" (код этого символа равен 58)
                                                if (recvdata[b] == 58)
                                                {
                                                    // инкрементируем переменную recv_cnt
                                                    recv_cnt++;
                                                }
                                                break;
                                            // если в переменную recv_cnt содержится 1
                                            case 1:
                                                // если очередной принятый байт не равен одному из двух символов конца данных (код символа конца равен 13) или одного из двух символов начала данных (код символа конца равен 10)
                                                if ((recvdata[b] != 13) && (recvdata[b] != 10))
                                                {
                                                    // копируем очередной принятый байт из буфера recvdata во вспомогательный буфер buf и инкрементируем j
                                                    buf[j++] = recvdata[b];
                                                }
                                                // если принятый байт равен "10" (символ начала данных)
                                                else if (recvdata[b] == 10)
                                                {
                                                    // инкрементируем переменную recv_cnt
                                                    recv_cnt++;
                                                }
                                                break;
                                        }
                                    }
                                    b++;
                                }

                                // если все данные получены
                                if (recv_cnt == 2)
                                {
                                    int i = 0; // вспомогательный счетчик
                                    // преобразуем эти байты в двоичный вид и помещаем во временный буфер in_buffer
                                    in_buffer = new byte[j / 2];
                                    // выполняем преобразование
                                    for (i = 0; i < (j / 2); i++)
                                    {
                                        in_buffer[i] = Service.AsciiByteToBinByte(buf, i * 2);
                                    }

                                    // очистка переменных
                                    recv_pos = 0;
                                    recv_cnt = 0;

                                    return RetCode.fSUCCESS; // возвращаем RetCode.fSUCCESS;
                                }

                                break;
                            default:
                                throw new UserException("Runtime error! SocketEx.Recieve.", _Services);
                        }
                    }
                    else
                    {
                        return RetCode.fTIMEOUT;
                    }
                }
            }
            catch (SocketException se)
            {
                // проверка необходимости вывода ошибки: кол-во сообщений
                 if (se.ErrorCode == 10060) // если произошло нормальное завершение сокета по таймауту
                {
                    return RetCode.fTIMEOUT; // если при чтении данных прошел таймаут, то возвращаем RetCode.fTIMEOUT
                }
                else
                {
                    if (!_QuitByUser) // если завершение обмена было выполнено не по причине желания оператора, то выводим ошибку в лог
                    {
                        _Services.Logger.AddMessage("Ошибка выполнения SocketEx::Recieve(!): " + se.Message);
                        return RetCode.fERROR; // если желания оператора, то возвращаем RetCode.fERROR
                    }
                    else
                    {
                        return RetCode.fERROR;
                    }
                }
            }
            catch (Exception e)
            {
                if (!_QuitByUser) // если завершение обмена было выполнено не по причине желания оператора, то выводим ошибку в лог
                {
                    _Services.Logger.AddMessage("Ошибка выполнения SocketEx::Recieve(!): " + e.Message);
                    return RetCode.fERROR; // если желания оператора, то возвращаем RetCode.fERROR
                }
                else
                {
                    return RetCode.fERROR;
                }
            }
        }

        /// <summary>
        /// Frames the request for the protocol, then sends and receives up to _try_cnt times. A
        /// send failure or fERROR ends the exchange at once; a timeout or bad checksum is retried.
        /// </summary>
        public RetCode SendEndRecieve(byte[] out_buffer, ref byte[] in_buffer)
        {// запись данных в порт и чтение результата
            RetCode ret_val = RetCode.fTIMEOUT; // возвращаемое значение

            // проверяем, был ли произведен вызов метода SocketEx::InitSocket перед вызовом текущего метода
            if (_WasInited == 0)
            {
                _Services.Logger.AddMessage("Не был произведен вызов метода SocketEx::InitSocket");
                return RetCode.fERROR;
            }
            
            int SendLen = 0;
            byte[] check_out_buffer = null;

            switch (_ProtocolType)
            {
                case TSocketProtocolType.SOCK__MODBUS_RTU:                    
                    // In RTU mode out_buffer must already end with its two CRC bytes; it is sent
                    // as is.
                    check_out_buffer = new byte[out_buffer.Length];
                    Array.Copy(out_buffer, 0, check_out_buffer, 0, out_buffer.Length);
                    SendLen = out_buffer.Length;
                    break;
                case TSocketProtocolType.SOCK__ASCII:
                    // In ASCII mode the last two bytes of out_buffer are dropped and replaced by a
                    // one-byte LRC. The frame is ':', two hex characters per byte, the LRC, then
                    // CR LF. For a 6-byte out_buffer that is 1 + 4*2 + 2 + 2 = 13 bytes, which
                    // matches (6-2+1)*2+3.
                    check_out_buffer = new byte[((out_buffer.Length - 2 + 1) * 2) + 3];
                    byte check_sum = Service.Crc(out_buffer, (ushort)(out_buffer.Length - 2));
                    check_out_buffer[SendLen++] = 58;
                    for (int i = 0; i < (out_buffer.Length - 2); i++)
                    {
                        Service.BinByteToAsciiByte(out_buffer[i], check_out_buffer, SendLen);
                        SendLen += 2;
                    }
                    Service.BinByteToAsciiByte(check_sum, check_out_buffer, SendLen);
                    SendLen += 2;
                    check_out_buffer[SendLen++] = 13;
                    check_out_buffer[SendLen++] = 10;
                    break;
                default:
                    throw new UserException("Runtime error! SocketEx.SendEndRecieve.", _Services);
            }

            // входим в цикл отправки сообщения "количество попыток обмена"

            int i_try_cnt;

            for (i_try_cnt = 0; i_try_cnt < _try_cnt; i_try_cnt++)
            {
                // вызываем метод SocketEx::Send класса SocketEx
                ret_val = Send(check_out_buffer);

                // проверяем результат возврата 
                if (ret_val != RetCode.fSUCCESS) // если произошла какая-нибудь ошибка 
                {
                    return ret_val; // возвращаем ошибку
                }

                // вызываем метод SocketEx::Recieve класса SocketEx
                ret_val = Recieve(ref in_buffer);

                // в зависимости от результата возвращенного методом SocketEx::Recieve определяем:
                // правильно ли прочитанно сообщение или произошла ошибка
                switch (ret_val)
                {
                    // если всё правильно
                    case RetCode.fSUCCESS:
                        // проверяем размер массива in_buffer
                        if (in_buffer.Length >= 2)
                        {
                            // выполняем проверку контрольной суммы
                            ushort checksum_local;
                            ushort checksum_recv;

                            int flag = 0;
                            switch (_ProtocolType)
                            {
                                case TSocketProtocolType.SOCK__MODBUS_RTU:
                                    checksum_local = Service.Crc16(in_buffer, (ulong)(in_buffer.Length - 2));
                                    checksum_recv = BitConverter.ToUInt16(in_buffer, in_buffer.Length - 2);
                                    flag = ((checksum_local == checksum_recv) ? 1 : -1);
                                    break;
                                case TSocketProtocolType.SOCK__ASCII:
                                    // In ASCII mode the last decoded byte is the LRC of the bytes
                                    // before it.
                                    byte check_sum = Service.Crc(in_buffer, (ushort)(in_buffer.Length - 1));
                                    byte r_check_sum = in_buffer[in_buffer.Length - 1];
                                    flag = ((check_sum == r_check_sum) ? 1 : -1);
                                    break;
                                default:
                                    throw new UserException("Runtime error! SocketEx.SendEndRecieve.", _Services);
                            }

                            if ((flag == -1) && (_Services != null))
                            {
                                string s = "Не сошлась контрольная сумма!";
                                byte[] sf = new byte[1];
                                _Services.Logger.AddFrame(sf, FrameKind.fkRequest, s);
                                _Services.Logger.AddMessage(s);
                            }

                            // если контрольные суммы сошлись
                            if (flag == 1)
                            {
                                return RetCode.fSUCCESS; // возвращаем RetCode.fSUCCESS
                            } // конец if (local_crc == recv_crc)
                            else
                            {// если контрольные суммы не сошлись

                                // если перепробовали все попытки обмена
                                if (i_try_cnt == (_try_cnt - 1))
                                {
                                    // возвращаем RetCode.fBAD_CRC
                                    return RetCode.fBAD_CRC;
                                }
                            } // конец else if(local_crc == recv_crc)
                        } // конец if (in_buffer.Length >= 2)
                        break;
                    // если произошла ошибка
                    case RetCode.fERROR:
                        // прерываем процесс повторной попытки обмена
                        return RetCode.fERROR;
                    // если пользователь решил отменить обмен
                    case RetCode.fUSER_BREAK:
                        return RetCode.fUSER_BREAK;
                } // конец switch(ret_val)
            } // конец for(UINT i_try_cnt = 0; i_try_cnt < _try_cnt; i_try_cnt++)

            // Also reached when every attempt timed out or returned too short a reply.
            return RetCode.fTIMEOUT; // возвращаем RetCode.fTIMEOUT
        }
    }
}
