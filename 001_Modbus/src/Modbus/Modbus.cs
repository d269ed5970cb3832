/*
 * Acts as a Modbus RTU master over an ITransport: it builds request frames ending in a CRC-16 (low
 * byte first), writes them, waits until the expected number of reply bytes has arrived or a
 * timeout passes, checks the reply's CRC and copies out the data. The frame builders store the
 * expected reply length in MbCount, and the send methods then poll the transport against it, so a
 * frame has to be built right before it is sent and no other exchange may run in between.
 * SendRequestToPort serves the standard register functions and splits large counts into blocks.
 * SendRequestToPort_fun65WithOutMutex serves function 65, whose reply may lead to follow-up
 * requests that fetch a longer buffer. An AutoResetEvent serializes exchanges on one instance, and
 * SendRequest and SendRequest_fun65 apply the stored transport and device address.
 */
using IrisTransport;
using ModbusLib.ModbusClient.MemoryMapDevice.Param.Journal;
using Modbus.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using NLog;

namespace Modbus
{
    public class Modbus
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Running totals that this class never resets: counterSend grows once per frame written,
        /// counterSucc once per reply whose CRC checks, and counterErr once per failed connect,
        /// write, timeout or read. Follow-up requests made by the function-65 path are counted as
        /// well.
        /// </summary>
        public uint counterSend = 0;
        public uint counterSucc = 0;
        public uint counterErr = 0;

        /// <summary>
        /// Null until a non-null transport is supplied; while it is null, SendRequest and
        /// SendRequest_fun65 return null at once.
        /// </summary>
        private ITransport SerialPortActive_ = null;
        public ITransport SerialPortActive
        {
            get
            {
                return SerialPortActive_;
            }
        }

        /// <summary>
        /// Function and register address of the last frame built by GenerateRequest, handed on to
        /// ReadResponse; GenerateRequest_Fun65 does not update them.
        /// </summary>
        private MB_Functions MbFuncReq;
        /// <summary>
        /// Set by each frame builder and, in the function-65 path, replaced by the length taken
        /// from the reply head; the wait loops compare buffered bytes against it, so it must
        /// describe the frame just sent.
        /// </summary>
        private int MbCount;         //ожидаемое кол-во байт ответа

        private ushort AddrMMReq;
        private uint AddrMb_ = 0;//адрес устройства
        public uint AddrMb
        {
            get
            {
                return AddrMb_;
            }
        }

        /// <summary>
        /// Created signaled, so the first WaitOne passes at once; the thread that passed must call
        /// Set to let the next exchange in, otherwise every later send blocks.
        /// </summary>
        private AutoResetEvent MutexIOMb_ = new AutoResetEvent(true);

        private delegate Boolean delThread(uint addrMm, MB_Functions mB_Functions, byte[] buf, uint count);
        /// <summary>
        /// Leaves no transport and address 0, so sends return null until SetSerial supplies a
        /// transport.
        /// </summary>
        public Modbus()
        { }

        /// <summary>
        /// A null transport is ignored, leaving SerialPortActive null.
        /// </summary>
        public Modbus(ITransport serialPortActive)
        {
            if (serialPortActive != null)
            {
                SerialPortActive_ = serialPortActive;
            }
        }
        public Modbus(ITransport serialPortActive, uint addrMb) : this(serialPortActive)
        {
            AddrMb_ = addrMb;
        }

        /// <summary>
        /// A null transport changes nothing, not even the address.
        /// </summary>
        public void SetSerial(ITransport serialPortActive, uint addrMb)
        {
            if (serialPortActive != null)
            {
                SerialPortActive_ = serialPortActive;
                AddrMb_ = addrMb;
            }
        }

        /// <summary>
        /// Releases the exchange lock and then disconnects the transport, so a thread blocked in
        /// WaitOne can continue.
        /// </summary>
        public void ResetSerial()
        {
            if (MutexIOMb_ != null)
            {
                // The empty catch absorbs the ObjectDisposedException that Set throws once Dispose
                // has run.
                try
                {
                    MutexIOMb_.Set();// Отпускаем случай что заблокирован
                }
                catch
                {

                }
            }


            SerialPortActive_?.Disconnect();
        }

        public bool SerialIsOpen()
        {
            if (SerialPortActive_?.IsConnected() == true)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Disposes the exchange lock; after this a send throws ObjectDisposedException at WaitOne,
        /// so call it only once no sends remain.
        /// </summary>
        public void Dispose()
        {
            MutexIOMb_.Dispose();

        }

        /// <summary>
        /// Opens the given port and returns true only if the port reports open afterwards; any
        /// exception from Open yields false.
        /// </summary>
        public bool OpenComPort(ref SerialPort serialPort, string portName, int addrMb, int baudrate)
        {

            try
            {
                serialPort.Open();
                if (serialPort.IsOpen)
                {
                    return true;
                }
            }
            catch (Exception ee)
            {


            }
            return false;
        }

        /// <summary>
        /// Builds a function-65 frame: device address, function, low byte of addrMM, a zero byte,
        /// count as one byte, then count bytes of val, then the CRC. For count = 5 the frame is 12
        /// bytes, and val must hold at least count bytes.
        /// </summary>
        public byte[] GenerateRequest_Fun65(uint addrMb, MB_Functions mB_Functions, ushort addrMM, int count, byte[] val)
        {
            byte[] buf = new byte[7 + count];
            Crc mCRC = new Crc();
            ushort CRC;
            int Counter = 0;

            buf[Counter++] = (byte)(addrMb);
            buf[Counter++] = (byte)mB_Functions;


            {
                // A placeholder length large enough that the function-65 wait loop keeps waiting
                // until the 5-byte reply head supplies the real length, or until the timeout ends
                // the wait.
                MbCount = 255;
                buf[Counter++] = (byte)(addrMM & 0x00ff);
                buf[Counter++] = 0;
                buf[Counter++] = (byte)count;
                for (int i = 0; i < count; i++)
                {
                    buf[Counter++] = val[i];
                }
            }

            // The CRC covers every byte written so far and is appended low byte first, the same
            // order in which checkResponse reads it back.
            CRC = mCRC.crc16(buf, (uint)Counter);

            buf[Counter++] = (byte)(CRC & 0x00ff);
            buf[Counter++] = (byte)((CRC & 0xff00) >> 8);

            return buf;

        }

        /// <summary>
        /// Builds a standard request frame and records MbCount, MbFuncReq and AddrMMReq for the
        /// reply that follows. Register addresses, counts and values are written high byte first,
        /// and the CRC low byte first.
        /// </summary>
        public byte[] GenerateRequest(uint addrMb, MB_Functions mB_Functions, ushort addrMM, int count, ushort[] val = null)
        {
            // Eight bytes hold the address, function, four parameter bytes and the CRC; a
            // multiple-register write adds the byte-count byte and two bytes per value, e.g. 9 + 2
            // * 10 = 29 bytes for ten registers.
            byte[] buf = new byte[8 + (mB_Functions == MB_Functions.MB_WRITE_MULTIPLE_REGISTERS ? count * 2 + 1 : 0)];
            //сумма байт пакета для запроса

            try
            {

                // A read reply holds the address, function, byte count, two bytes per register and
                // the CRC: ten registers give 2 * 10 + 5 = 25 bytes.
                MbCount = count * 2 + 5;
                if (mB_Functions == MB_Functions.MB_WRITE_MULTIPLE_REGISTERS)
                {
                    // The write-multiple reply echoes address, function, start and count, which is
                    // 8 bytes with the CRC.
                    MbCount = 8;
                }
                if (mB_Functions == MB_Functions.MB_WRITE_SINGLE_REGISTER)
                {
                    // The reply echoes address, function, register and value: 8 bytes with the CRC.
                    MbCount = 8;
                }

                MbFuncReq = mB_Functions;
                AddrMMReq = addrMM;
                Crc CRC = new Crc();
                ushort CRCValue;
                int Counter = 0;

                // Only the low byte of addrMb is sent, so addresses above 255 wrap.
                buf[Counter++] = (byte)(addrMb);
                buf[Counter++] = (byte)mB_Functions;
                // Coil and discrete-input functions only write address and function; their frame
                // carries just the CRC after that and unused zero bytes.
                switch (mB_Functions)
                {
                    case MB_Functions.MB_READ_COILS:
                        break;
                    case MB_Functions.MB_READ_DISCRETE_INPUTS:
                        break;
                    case MB_Functions.MB_WRITE_SINGLE_COIL:
                        break;

                    case MB_Functions.MB_WRITE_SINGLE_REGISTER:
                        if (val != null)
                        {
                            buf[Counter++] = (byte)((addrMM & 0xff00) >> 8);
                            buf[Counter++] = (byte)(addrMM & 0x00ff);
                            buf[Counter++] = (byte)((val[0] & 0xff00) >> 8);
                            buf[Counter++] = (byte)(val[0] & 0x00ff);
                        }
                        break;
                    case MB_Functions.MB_WRITE_MULTIPLE_REGISTERS:
                        if (val != null)
                        {
                            buf[Counter++] = (byte)((addrMM & 0xff00) >> 8);
                            buf[Counter++] = (byte)(addrMM & 0x00ff);
                            buf[Counter++] = (byte)((count & 0xff00) >> 8);
                            buf[Counter++] = (byte)(count & 0x00ff);
                            // Byte count of the data that follows; SendRequestToPort caps blocks
                            // at 117 registers, so this stays at most 234 and fits in one byte.
                            buf[Counter++] = (byte)(count * 2);
                            for (int i = 0; i < count; i++)
                            {
                                buf[Counter++] = (byte)((val[i] & 0xff00) >> 8);
                                buf[Counter++] = (byte)(val[i] & 0x00ff);
                            }
                        }
                        break;
                    case MB_Functions.MB_READ_HOLDING_REGISTERS:
                    case MB_Functions.MB_READ_INPUT_REGISTERS:
                        // Reads carry only the start register and the register count; val is not
                        // consulted.
                        buf[Counter++] = (byte)((addrMM & 0xff00) >> 8);
                        buf[Counter++] = (byte)(addrMM & 0x00ff);
                        buf[Counter++] = (byte)((count & 0xff00) >> 8);
                        buf[Counter++] = (byte)(count & 0x00ff);

                        break;
                }


                // The CRC covers only the bytes actually written, so for the coil functions it
                // covers the first two bytes and lands at index 2.
                CRCValue = CRC.crc16(buf, (uint)Counter);

                buf[Counter++] = (byte)(CRCValue & 0x00ff);
                buf[Counter++] = (byte)((CRCValue & 0xff00) >> 8);
            }
            catch
            { }

            return buf;

        }

        /// <summary>
        /// Runs one function-65 exchange without taking the lock, so it may only be called by a
        /// holder of MutexIOMb_, either SendRequestToPort_fun65 or its own recursion below. It
        /// returns the data part of a reply whose CRC checks, or the concatenated long buffer when
        /// the reply flags one. It returns null after a failed connect or write, and after every
        /// try has gone by without a good reply.
        /// </summary>
        public byte[] SendRequestToPort_fun65WithOutMutex(ref ITransport serial, uint addrMb, MB_Functions mB_Functions, ushort addrMM, int count, byte[] val = null, int timeWaitResponse_ms = 1000, int CountTry = 3)
        {
            if (serial == null)
            {
                return null;
            }

            Logger.Debug($"Модбас адрес {addrMb} 65 функция {Enum.GetName(typeof(MB_Functions), mB_Functions)} регистр адрес{addrMM.ToString("X2")} кол-во {count} ");


            // Bluetooth serial ports get a fixed 4000 ms wait, while other serial ports at 28800
            // baud or less double the given wait, e.g. 1000 becomes 2000 ms; any Serial-type
            // transport is cast to SerialTransport here.
            if (serial.Type == TransportType.Serial)
            {
                if (serial.getPortType() == "BTHENUM")
                {
                    timeWaitResponse_ms = 4000;
                }
                else if (((SerialTransport)serial).serialPort.BaudRate <= 28800)
                {
                    timeWaitResponse_ms *= 2;
                }
            }

            // Building the frame here resets MbCount to the 255 placeholder before the wait below.
            byte[] bufSend = GenerateRequest_Fun65(addrMb, mB_Functions, addrMM, count, val);
         


            byte[] bufRead = null;
            bool isSucc = false;
            // Ends after CountTry attempts or at the first reply whose CRC checks; an attempt that
            // lowered nAttempt is repeated without being counted.
            for (int nAttempt = 0; nAttempt < CountTry && !isSucc; nAttempt++)
            {
                try
                {
                    if (serial.IsConnected())
                    {
                        // A reply that came after an earlier call gave up would be read as this
                        // call's reply (only the CRC is checked): drop it before asking.
                        if (serial is SerialTransport st && st.serialPort.BytesToRead > 0)
                            st.serialPort.DiscardInBuffer();
                        serial.Write(bufSend, 0, bufSend.Length);
                    }
                    else
                    {
                        // On a Bluetooth port a lost connection uses up one attempt while
                        // reconnecting; any other transport returns null at once.
                        if (serial.Type == TransportType.Serial && serial.getPortType() == "BTHENUM")
                        {
                            try
                            {
                                serial.Connect();
                            }
                            catch (Exception e)
                            {


                            }
                            Logger.Error($"Соединение не установлено {serial.ToString()} ,осталось попыток:{CountTry - nAttempt}");
                            counterErr++;
                            continue;
                        }
                        Logger.Error("Соединение не установлено " + serial.ToString());
                        return bufRead;
                    }
                }

                catch (Exception e)
                {
                    // A failed write on a Bluetooth port leads to a disconnect and reconnect and
                    // uses up one attempt; on any other transport the exception ends the call with
                    // null.
                    if (serial.Type == TransportType.Serial && serial.getPortType() == "BTHENUM")
                    {
                        Logger.Debug($"Ошибка отправки {e.Message},осталось попыток:{CountTry - nAttempt} ");
                        try
                        {
                            serial.Disconnect();
                            serial.Connect();
                        }
                        catch (Exception e1)
                        {

                        }
                        counterErr++;
                        continue;
                    }
                    Logger.Debug("Ошибка отправки " + e.Message);
                    return bufRead;
                }
                counterSend++;



                var mControlReceive = false;//пришел все заимствуем из запроса
                if (serial.IsConnected())
                {
                    byte[] head = new byte[5];

                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                    int headindex = 0;
                    // Waits until the bytes buffered plus those already read into head reach
                    // MbCount; the stopwatch bounds the wait only while bytes stay short. Only a
                    // serial transport is waited on; others go straight to the fixed read below.
                    while (serial.Type == TransportType.Serial && serial.IsConnected() && (((SerialTransport)serial).serialPort.BytesToRead + headindex) < (MbCount))
                    {
                        sw.Start();
                        if (((SerialTransport)serial).serialPort.BytesToRead + headindex >= 5 && headindex == 0)//проверка
                        {
                            int count_byte = serial.Read(head, 0, 5);

                            if (count_byte == 5)
                            {
                                // Once five bytes have arrived, MbCount becomes the word at offset
                                // 3 of the head plus 7, e.g. a word of 20 gives 27.
                                MbCount = global::Modbus.Utility.Convert.GetWord(head, 3) + 7;
                            }
                            headindex = 5;
                        }
                        // On timeout the loop stops; whatever bytes have arrived are still read
                        // below, unless the reply was a busy answer.
                        if (sw.ElapsedMilliseconds >= timeWaitResponse_ms)
                        {
                            sw.Stop();
                            // This matches only after the head was read: the function byte with
                            // its top bit set and exception code 6, which the Modbus standard
                            // defines as server busy. The attempt is then not counted and no read
                            // follows, so the request is sent again.
                            if (head.Length == 5 && head[1] == (byte)(bufSend[1] | 0b1000_0000) && head[2] == 6)
                            {
                                nAttempt--;
                                mControlReceive = true;
                                break;
                            }

                            break;
                        }
                    }

                    if (!mControlReceive)
                    {
                        // A serial transport reads what is buffered; any other transport asks Read
                        // for up to 255 bytes.
                        uint bytesToRead = (uint)((serial.Type == TransportType.Serial) ? ((SerialTransport)serial).serialPort.BytesToRead : 255);
                        if (bytesToRead > 0)
                        {
                            try
                            {
                                // bufTot starts with the five head bytes and takes the rest from
                                // index headindex on. When no head was read, headindex is 0 and
                                // the read starts at index 0, so five spare bytes remain at the
                                // end; cnt_bytes counts only what arrived.
                                byte[] bufTot = new byte[head.Length + bytesToRead];
                                System.Buffer.BlockCopy(head, 0, bufTot, 0, head.Length);
                                int cnt_bytes = (serial.Read(bufTot, headindex, (int)bytesToRead) + headindex);

                                if (checkResponse(bufTot, (uint)cnt_bytes))
                                {
                                    isSucc = true;
                                    counterSucc++;
                                    if (ReadResponse(AddrMMReq, MbFuncReq, bufTot, (uint)cnt_bytes))
                                    {
                                        // When the top bit of bufTot[5] is clear, bufTot[4] minus
                                        // one bytes starting at index 6 are the data, e.g. a value
                                        // of 11 gives 10 bytes.
                                        int cnt_byte_add = bufTot[4];

                                        if ((bufTot[5] & 0b1000_0000) == 0)
                                        {
                                            bufRead = new byte[cnt_byte_add - 1];

                                            System.Buffer.BlockCopy(bufTot, (5 + 1), bufRead, 0, cnt_byte_add - 1);//с 6 байта когда одна функция
                                            // A value of 1 in bufTot[4] yields an empty array,
                                            // which ends the retry loop and is returned.
                                            if (bufRead.Length == 0)
                                            {
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // With the top bit set, bytes 6 to 9 give adr, the
                                            // length the loop below collects up to, and the first
                                            // 244 bytes of data start at index 10.
                                            bufRead = new byte[248 - 4];
                                            UInt32 adr = (UInt32)global::Modbus.Utility.Convert.GetDWordInd(bufTot, 6);
                                            System.Buffer.BlockCopy(bufTot, 10, bufRead, 0, 248 - 4);
                                            if (bufRead.Length == 0)
                                            {
                                                break;
                                            }
                                            List<byte> bufAll = new List<byte>(bufRead);
                                            int addrindex = 248 - 4;
                                            // Example: adr = 600 leads to a request for 210 bytes
                                            // from offset 244. If it returns 214 bytes, 210 are
                                            // appended after the first 4 are dropped and addrindex
                                            // becomes 454. Then 146 more are asked for, and the
                                            // loop ends at 600.
                                            while (adr > (addrindex))
                                            {
                                                byte[] buf65 = new byte[5];
                                                byte[] bufIn = global::Modbus.Utility.Convert.GetByte(addrindex);
                                                System.Buffer.BlockCopy(bufIn, 0, buf65, 0, bufIn.Length);
                                                // Asks for the remainder, at most 210 bytes per
                                                // request.
                                                buf65[4] = (byte)(adr - addrindex < 210 ? adr - addrindex : 210);
                                                // This recursive call goes to the same serial and
                                                // addrMb and skips the lock, which the caller
                                                // already holds.
                                                byte[] responceBuf = SendRequestToPort_fun65WithOutMutex(ref serial, addrMb, MB_Functions.MB_USER_FUNCTION_65, (ushort)mbuf65_SubfunctionCode.MBUF65_SC_READ_BUFFER, 5, buf65);
                                                // A failed follow-up request abandons the whole
                                                // buffer.
                                                if (responceBuf == null)
                                                {
                                                    return null;
                                                }
                                                // Advances by the bytes kept rather than by the
                                                // amount asked for, so a shorter answer simply leads
                                                // to another request.
                                                addrindex += responceBuf.Length - 4;
                                                byte[] addBuf = new byte[responceBuf.Length - 4];
                                                System.Buffer.BlockCopy(responceBuf, 4, addBuf, 0, addBuf.Length);

                                                bufAll.AddRange(addBuf);
                                            }
                                            // A final function-65 request with count 0 goes out
                                            // before returning; its reply is not examined.
                                            SendRequestToPort_fun65WithOutMutex(ref serial, addrMb, MB_Functions.MB_USER_FUNCTION_65, (ushort)mbuf65_SubfunctionCode.MBUF65_SC_READ_BUFFER, 0, null);
                                            return bufAll.ToArray();
                                        }
                                    }
                                }
                                else
                                {

                                    Logger.Error($"ошибка расспозновании ответа "+ BitConverter.ToString(bufTot));
                                }


                            }
                            catch (Exception e)
                            {
                                Logger.Debug(e);
                                counterErr++;
                            }
                        }
                    }
                    else
                    {
                        counterErr++;
                    }
                }
                else
                {

                    counterErr++;
                }
            }
            if (!isSucc)
            {
                Logger.Debug($"прерван по ошибке ответа");
            }
            return bufRead;
        }

        /// <summary>
        /// Holds the exchange lock around one function-65 exchange, including any follow-up
        /// requests it makes.
        /// </summary>
        public byte[] SendRequestToPort_fun65(ref ITransport serial, uint addrMb, MB_Functions mB_Functions, ushort addrMM, int count, byte[] val = null, int timeWaitResponse_ms = 1000, int CountTry = 3)
        {

            // Set is in a finally, so an exception inside the call still releases the lock.
            MutexIOMb_.WaitOne();
            byte[] bufRead;
            try
            {
                bufRead = SendRequestToPort_fun65WithOutMutex(ref serial, addrMb, mB_Functions, addrMM, count, val, timeWaitResponse_ms, CountTry);
            }
            finally
            {
                MutexIOMb_.Set();
            }
            return bufRead;

        }

        /// <summary>
        /// Sends a standard register request, splitting count into blocks of at most 117 registers
        /// at consecutive addresses and retrying each block up to CountTry times. Read data from
        /// all blocks is gathered into one array of count * 2 bytes in register order. The result
        /// is null on failure, or the marker FF FF 80 after an exception reply.
        /// </summary>
        public byte[] SendRequestToPort(ref ITransport serial, uint addrMb, MB_Functions mB_Functions, ushort addrMM, int count, ushort[] val = null, int timeWaitResponse_ms = 1000, int CountTry = 3)
        {
            // Returns before taking the lock, so a null transport never blocks.
            if (serial == null)
            {
                return null;
            }


            // Same wait scaling as the function-65 path, except that Bluetooth ports get 2000 ms.
            if (serial.Type == TransportType.Serial)
            {
                if (serial.getPortType() == "BTHENUM")
                {
                    timeWaitResponse_ms = 2000;
                }
                else if (((SerialTransport)serial).serialPort.BaudRate <= 28800)
                {
                    timeWaitResponse_ms *= 2;
                }
            }



            int count_bytes = count;
            // Every return below calls Set first; any new exit path must do the same, or later
            // sends block in WaitOne forever.
            MutexIOMb_.WaitOne();
            byte[] backBuf = null;
            byte[] bufRead = null;
            int Offset = 0;

            // Example: count = 250 gives blocks of 117, 117 and 16 registers at offsets 0, 117 and
            // 234.
            while (count_bytes > 0)
            {
                int count_byte_send = count_bytes;
                Offset = (count - count_bytes);
                if (count_bytes > 117)
                {
                    count_byte_send = 117;
                    count_bytes -= 117;
                }
                else
                {
                    count_bytes = 0;
                }

                // Each block of a write takes the values from Offset on.
                byte[] bufSend = GenerateRequest(addrMb, mB_Functions, (ushort)(addrMM + Offset), count_byte_send, val?.Skip(Offset).ToArray());
                var isSucc = false;
                var mControlReceive = false;//пришел все заимствуем из запроса
                Logger.Debug($"Модбас адрес {addrMb} функция {Enum.GetName(typeof(MB_Functions), mB_Functions)} регистр адрес{string.Format("0x{0:X}", addrMM)} кол-во {count_byte_send} ");
                // Retries only the current block; a busy reply lowers nAttempt so that the same
                // attempt is repeated.
                for (int nAttempt = 0; nAttempt < CountTry && !isSucc; nAttempt++)
                {
                    try
                    {
                        if (serial.IsConnected())
                        {
                            // As in the function-65 path: drop a late reply to an earlier call.
                            if (serial is SerialTransport st && st.serialPort.BytesToRead > 0)
                                st.serialPort.DiscardInBuffer();
                            serial.Write(bufSend, 0, bufSend.Length);
                        }
                        else
                        {
                            // A Bluetooth port reconnects and uses up an attempt; any other
                            // transport releases the lock and returns whatever backBuf holds so
                            // far.
                            if (serial.Type == TransportType.Serial && serial.getPortType() == "BTHENUM")
                            {
                                try
                                {
                                    serial.Connect();

                                }
                                catch (Exception e)
                                {


                                }
                                Logger.Error($"Соединение не установлено {serial.ToString()} ,осталось попыток-{CountTry - nAttempt}");
                                counterErr++;
                                continue;
                            }
                            MutexIOMb_.Set();
                            Logger.Error("Соединение не установлено " + serial.ToString());
                            return backBuf;
                        }
                    }

                    catch (Exception e)
                    {
                        // A failed write on a Bluetooth port reconnects and uses up an attempt; on
                        // any other transport the lock is released and backBuf is returned as it
                        // stands.
                        if (serial.Type == TransportType.Serial && serial.getPortType() == "BTHENUM")
                        {
                            Logger.Debug($"Ошибка отправки {e.Message},осталось попыток-{CountTry - nAttempt} ");

                            try
                            {
                                serial.Disconnect();
                                serial.Connect();
                            }
                            catch (Exception e1)
                            {

                            }
                            counterErr++;
                            continue;
                        }
                        Logger.Debug("Ошибка отправки " + e.Message);
                        MutexIOMb_.Set();
                        return backBuf;
                    }
                    counterSend++;



                    mControlReceive = false;

                    if (serial.IsConnected())
                    {
                        if (serial.Type == TransportType.Serial)
                        {
                            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

                            try
                            {
                                // Waits until MbCount bytes are buffered or the timeout passes;
                                // only serial transports wait here, and others read at once below.
                                while (serial.IsConnected() && (((SerialTransport)serial).serialPort.BytesToRead) < (MbCount))
                                {

                                    sw.Start();

                                    if (sw.ElapsedMilliseconds >= timeWaitResponse_ms)
                                    {
                                        sw.Stop();
                                        // An exception reply is 5 bytes: address, function with
                                        // its top bit set, exception code and CRC.
                                        if (((SerialTransport)serial).serialPort.BytesToRead == 5)//возможен что пришла ошибка
                                        {
                                            Logger.Debug("возможно был получен с ошибкой пакет");
                                            byte[] rr5 = new byte[5];
                                            serial.Read(rr5, 0, 5);

                                            mControlReceive = true;
                                            // Code 6 undoes the attempt count, so the block is
                                            // retried without using up a try, for as long as such
                                            // replies come back; any other code ends the attempt.
                                            if (rr5[2] != 6)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                nAttempt--;
                                            }

                                        }
                                        else
                                        {
                                            // Any other short byte count skips the normal read;
                                            // those bytes are drained in the else branch below and
                                            // counted as an error.
                                            mControlReceive = true;
                                        }

                                        break;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Debug(e);
                                counterErr++;
                            }
                        }

                        if (!mControlReceive)
                        {
                            uint bytesToRead = 0;
                            if (serial.Type == TransportType.Serial)
                            {
                                try
                                {
                                    bytesToRead = (uint)((serial.IsConnected()) ? ((SerialTransport)serial).serialPort.BytesToRead : 0);
                                }
                                catch (Exception e)
                                {
                                    Logger.Debug(e);
                                    counterErr++;
                                }

                            }
                            else
                            {
                                // Non-serial transports ask Read for up to 256 bytes.
                                bytesToRead = 256;
                            }
                            if (bytesToRead > 0)
                            {
                                try
                                {

                                    bufRead = new byte[bytesToRead];
                                    int cnt_bytes_read = (serial.IsConnected()) ? serial.Read(bufRead, 0, (int)bytesToRead) : 0;
                                    // Any reply with the top bit of the function byte set returns
                                    // the 3-byte marker FF FF 80 instead of data, unless earlier
                                    // blocks already hold data.
                                    if (bufRead.Length > 2 && (bufRead[1] & 0b1000_0000) > 0)
                                    {
                                        backBuf = backBuf ?? new byte[3] { 0xFF, 0xFF, 0x80 };
                                        Logger.Error($"Получен ответ с кодом ошибки:{BitConverter.ToString(bufRead)}");
                                    }
                                    else if (mB_Functions == MB_Functions.MB_USER_FUNCTION_65 || MbCount <= cnt_bytes_read)
                                    {
                                        if (checkResponse(bufRead, (uint)cnt_bytes_read))
                                        {


                                            isSucc = true;
                                            counterSucc++;
                                            if (ReadResponse(AddrMMReq, MbFuncReq, bufRead, (uint)cnt_bytes_read))
                                            {
                                                if (backBuf == null || backBuf.Length != count * 2)
                                                {
                                                    // Allocated once for the full read (or in place
                                                    // of the marker of an earlier attempt's exception
                                                    // reply); each block copies its registers to
                                                    // offset Offset * 2.
                                                    backBuf = new byte[count * 2];
                                                }
                                                // Data starts at index 3, after address, function
                                                // and byte count: in the 250-register example, block
                                                // two lands at byte 234 and spans 234 bytes.
                                                System.Buffer.BlockCopy(bufRead, 3, backBuf, Offset * 2, count_byte_send * 2);
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    counterErr++;
                                    Logger.Debug(e);
                                }
                            }

                        }
                        else
                        {
                            uint bytesToRead = (uint)((serial.IsConnected()) ? ((SerialTransport)serial).serialPort.BytesToRead : 0);
                            bufRead = new byte[bytesToRead];

                            if (serial.IsConnected())
                            {
                                serial.Read(bufRead, 0, (int)bytesToRead);
                            }

                            counterErr++;
                            Logger.Debug("Данные получены после окончания ожидания ответа");
                        }
                    }
                    else
                    {
                        Logger.Debug($"Не открыт {serial}");

                        counterErr++;
                    }
                }
                if (!isSucc)
                {
                    Logger.Debug($"прерван по ошибке ответа");
                    // A block without a good reply fails the whole request: the other blocks' data
                    // is not handed back with zeros in its place.
                    if (backBuf?.Length == count * 2)
                    {
                        backBuf = null;
                    }
                    // The break also skips any blocks not yet sent.
                    break;
                }
            }
            MutexIOMb_.Set();
            return backBuf;
        }

        /// <summary>
        /// Uses the stored transport and address, with a 500 ms wait and 2 tries unless other
        /// values are given.
        /// </summary>
        public byte[] SendRequest(MB_Functions mB_Functions, ushort addrMM, int count, ushort[] val = null, int timeWaitResponse_ms = 500, int countTry = 2)
        {
            return SendRequestToPort(ref SerialPortActive_, AddrMb_, mB_Functions, addrMM, count, val, timeWaitResponse_ms, countTry);
        }


        public byte[] SendRequest_fun65(MB_Functions mB_Functions, ushort addrMM, int count, byte[] val = null, int timeWaitResponse_ms = 500, int countTry = 2)
        {
            return SendRequestToPort_fun65(ref SerialPortActive_, AddrMb_, mB_Functions, addrMM, count, val, timeWaitResponse_ms, countTry);
        }


        /// <summary>
        /// Returns the outcome of checkResponse for buf.
        /// </summary>
        public bool ReadResponse(uint addrMm, MB_Functions mB_Functions, byte[] buf, uint count)
        {

            if (checkResponse(buf, count))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Recomputes the CRC over all but the last two bytes and compares it with those two bytes,
        /// read low byte first; an empty reply fails without buf being read.
        /// </summary>
        public bool checkResponse(byte[] buf, uint count)
        {
            if (count == 0)
            {
                Logger.Error($"Пустой ответ");
                return false;
            }
            Crc CRC = new Crc();
            // For count = 8 the CRC covers bytes 0 to 5 and is compared with byte 6 (low) and byte
            // 7 (high).
            ushort CRCVal = CRC.crc16(buf, count - 2);
            ushort CRCMsg = (ushort)((buf[count - 1] << 8) | buf[count - 2]);
            if (CRCVal != CRCMsg)
            {
                Logger.Error($"CRC {CRCMsg} не равен {CRCVal} из {BitConverter.ToString(buf)}");

                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the device address and transport while the transport is connected, and a fixed
        /// inactive text otherwise.
        /// </summary>
        public override string ToString()
        {
            string s = string.Empty;
            if (SerialIsOpen())
            {
                s = string.Format("Адрес{0},{1}", AddrMb_, SerialPortActive_.ToString());
            }
            else
            {
                s = "не активен";
            }
            return s;
        }



    }
}
