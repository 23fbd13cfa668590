/*
 * Talks to a USB HID device through AtmelHIDwrapper to upload a file and to read and write a block
 * of 49 settings bytes. OpenFileAndFillArray reads a file whole, and ValidateFile checks its CRC,
 * product code and version. UploadFile then sends a header packet and, only if the device echoes
 * the same product code, streams the body in 528 byte pages split into 64 byte reports. Progress
 * goes out through the static FileUploadStatusChanged event. Each public device call starts with
 * FindHIDdevice and, once a device is found, calls CloseDevice before returning.
 */
using System;
using System.Threading;
using EseWindowsControlLibrary;
using System.IO;
using System.Windows.Forms;

namespace PatternGenControlPanel
{
    class FileUpload
    {
        /// <summary>
        /// Product code value that byte 2 of a file header must carry for
        /// GetProductNameFromProductCode to name it.
        /// </summary>
        public const Byte PRODUCT_DV_229_230 = 0X01;

        /// <summary>
        /// Offsets into the 16 byte file header that precedes the body; CRC1 and CRC2 hold the body
        /// CRC, high byte first.
        /// </summary>
        public const int INDEX_VERSION_MAJOR = 0x00;
		public const int INDEX_VERSION_MINOR = 0x01;
		public const int INDEX_PRODUCT_CODE = 0x02;
		public const int INDEX_RELEASE_MONTH = 0x03;
		public const int INDEX_RELEASE_DAY = 0x04;
		public const int INDEX_RELEASE_YEAR = 0x05;
		public const int INDEX_CRC1 = 0X06;
		public const int INDEX_CRC2 = 0X07;

		/// <summary>
		/// The body starts here: everything before it is header, and everything from it on is cut
		/// into 528 byte pages for upload.
		/// </summary>
		public const int INDEX_START_OF_FILE = 0x10;

		/// <summary>
		/// Command codes placed at byte 4 of each outgoing report, after the four fixed leading
		/// bytes.
		/// </summary>
		public const int COMMAND_QUERY_PRODUCT_INFO = 0x00;
		public const int COMMAND_UPLOAD_FILE = 0x01;
		public const int COMMAND_UPDATE_SETTINGS = 0x02;
		public const int COMMAND_TRANSFER_SERIAL_DATA = 0x03;

		/// <summary>
		/// Settings exchange codes: the start marker sits at frame position 0 and the end marker at
		/// 99, and GetSettings sends QUERY_SETTINGS_DATA as the request in byte 6.
		/// </summary>
		public const Byte SETTINGS_DATA_START_CHAR = 0XFF;
		public const Byte SETTINGS_DATA_END_CHAR = 0XFE;
		public const Byte QUERY_SETTINGS_DATA = 0XFC;

		public const int TOTAL_SETTINGS_RECEIVE_TRANSFER_PACKETS = 0x02;

		public const int BYTES_PER_TRANSFER_PACKET = 64;
		/// <summary>
		/// Each of the 49 settings bytes travels as two nibble bytes, giving 98; start and end
		/// markers make 100 transfer bytes, and 128 is two full 64 byte reports.
		/// </summary>
		public const int SETTINGS_LENGTH = 49;
		public const int SETTINGS_LENGTH_AFTER_SPLITTING = (SETTINGS_LENGTH * 2);
        public const int SETTINGS_TRANSFER_LENGTH = SETTINGS_LENGTH_AFTER_SPLITTING + 2;
        public const int TOTAL_SETTINGS_TRANSFER_LENGTH = 128;

		/// <summary>
		/// Result codes of UploadFile and ValidateFile; success is 0 and the errors count down from
		/// 0xFF.
		/// </summary>
		public const int ERROR_FILE_INVALID_VERSION = 0XFA;
		public const int ERROR_FILE_UPLOAD_NO_RESPONSE = 0XFB;
		public const int ERROR_CRC_FILE_UPLOAD = 0XFC;  
		public const int ERROR_CRC_SOURCE_FILE = 0XFD;
		public const int ERROR_INVALID_PRODUCT_CODE = 0XFE;
		public const int ERROR_NO_CONNECTION = 0XFF;

		public const int WAS_SUCCESSFUL = 0x00;
		
		/// <summary>
		/// Reply offsets: the product code the device echoes sits at byte 4, where the product info
		/// block also starts.
		/// </summary>
		public const int INDEX_RESPONSE_PRODUCT_CODE = 0x04;
		public const int INDEX_RESPONSE_PRODUCT_INFO = 0x04;
		public const int INDEX_RESPONSE_STATUS = 0x05;
		public const int RESPONSE_STATUS_UPLOAD_BAD_CRC = 0x00;
		public const int RESPONSE_STATUS_UPLOAD_SUCCESS = 0x01;

		/// <summary>
		/// Offsets inside the 49 byte settings block: a text field from 0 up to 0x1F, then one byte
		/// per option from 0x20 to 0x30.
		/// </summary>
		public const int SETTINGS_FILE_SIZE = 49;
        public const int INDEX_TEXT = 0x00;
        public const int INDEX_RP188_ENABLE = 0x20;
        public const int INDEX_S352_ENABLE = 0x21;
        public const int INDEX_CC_ENABLE = 0x22;
        public const int INDEX_DROP_FRAME = 0x23;
        public const int INDEX_FORMAT = 0x24;
        public const int INDEX_PATTERN = 0x25;
        public const int INDEX_AUDIO_CONTROL = 0x26;
        public const int INDEX_MOTION = 0x27;
        public const int INDEX_COLOR_IRE = 0x28;
        public const int INDEX_TIMEBURN_POSITION_H = 0x29;
        public const int INDEX_TIMEBURN_POSITION_V = 0x2A;
        public const int INDEX_TIMEBURN_MODE = 0x2B;
        public const int INDEX_TEXTBURN_POSITION_H = 0x2C;
        public const int INDEX_TEXTBURN_POSITION_V = 0x2D;
        public const int INDEX_TEXTBURN_MODE = 0x2E;
        public const int INDEX_DVITC_ENABLE = 0x2F;
        public const int INDEX_DVITC_GEN_LINE = 0x30;

        /// <summary>
        /// Product code of the last header sent; SendHeaderPacket stores it and compares it with
        /// the device's reply in the same call.
        /// </summary>
        static Byte _FileProductCode = 0x00;


        public static event FileUploadStatusHandler FileUploadStatusChanged;

        // Method to fire the event.
        static void OnFileUploadStatusChanged(FileUploadStatusArgs fa)
        {
            // With no subscriber the event is null and the status is dropped.
            if (FileUploadStatusChanged != null)
            {
                FileUploadStatusChanged(fa);
            }
        }

        /// <summary>
        /// Opens the device, runs the header and page transfer, and closes the device on every
        /// path. fArray is the whole file, header included; it is not checked here, since
        /// ValidateFile does those checks.
        /// </summary>
        public static  int UploadFile(ref Byte[] fArray)
        {
            if (!AtmelHIDwrapper.FindHIDdevice())
            {
                AtmelHIDwrapper.CloseDevice();
                return ERROR_NO_CONNECTION;
            }
            int returnVal = UploadFileProc(ref fArray);
            AtmelHIDwrapper.CloseDevice();
            return returnVal;
        }

        /// <summary>
        /// Sends a product info query and polls for a reply up to 5000 times with 1 ms sleeps,
        /// pumping window messages between polls so the UI keeps responding.
        /// </summary>
        public static bool IsConnected(ref Byte[] productInfo)
        {
            if (!AtmelHIDwrapper.FindHIDdevice())
                return false;

            Byte[] sendData = new Byte[BYTES_PER_TRANSFER_PACKET];

            // Send PC ID
            sendData[0] = 0x99;
            sendData[1] = 0xAA;
            sendData[2] = 0x66;
            sendData[3] = 0x55;

            // Send Product ID 
            sendData[4] = COMMAND_QUERY_PRODUCT_INFO;

            // Clear rest of array
            for (int i = 5; i < 63; i++)
                sendData[i] = 0;

            int timeOut = 0;

            // now read response
            Byte[] rxData = new Byte[65];

            AtmelHIDwrapper.WriteData(sendData);
            while (timeOut < 5000)
            {
                if (AtmelHIDwrapper.ReadData(rxData))
                    break;
                Thread.Sleep(1);
                timeOut++;
                Application.DoEvents();
            }

            // Copies bytes 4 to 9 of the response, which begin with the product code at
            // INDEX_RESPONSE_PRODUCT_INFO. productInfo must hold at least 6 bytes.
            Array.Copy(rxData, INDEX_RESPONSE_PRODUCT_INFO, productInfo, 0, 6);

            AtmelHIDwrapper.CloseDevice();

            // No reply within about 5000 polls: the device does not answer, so it is not connected
            return (timeOut < 5000);
        }
        
        /// <summary>
        /// Splits the file at INDEX_START_OF_FILE into the 16 byte header and the body, so fArray
        /// needs at least 16 bytes. The body is sent only after the header is accepted; otherwise
        /// the header's error code is returned.
        /// </summary>
        static int UploadFileProc(ref Byte[] fArray)
        {
            Byte[] headerData = new Byte[FileUpload.INDEX_START_OF_FILE];
            Array.Copy(fArray, 0, headerData, 0, FileUpload.INDEX_START_OF_FILE);
            Byte[] fileData = new Byte[fArray.Length - FileUpload.INDEX_START_OF_FILE];
            Array.Copy(fArray, FileUpload.INDEX_START_OF_FILE, fileData, 0, fileData.Length);

            int success = SendHeaderPacket(ref headerData, ref fileData);

            if (success == WAS_SUCCESSFUL)
            {
                 success = SendFileData(ref fileData);
                return success;
            }

            return success;
        }

        /// <summary>
        /// Builds one 64 byte report from the header's command, version, product code and release
        /// date, followed by the big-endian page count and body CRC. It then polls up to 5 times,
        /// 200 ms apart, which is about one second.
        /// </summary>
        static int SendHeaderPacket(ref Byte[] hData, ref Byte[] fData)
        {
            Byte[] sendData = new byte[BYTES_PER_TRANSFER_PACKET];

            // Send PC ID
            sendData[0] = 0x99;
            sendData[1] = 0xAA;
            sendData[2] = 0x66;
            sendData[3] = 0x55;

            // Send Product ID = file upload
            sendData[4] = COMMAND_UPLOAD_FILE;

            // Send Major.Minor, Product, Release date
            sendData[5] = hData[INDEX_VERSION_MAJOR];
            sendData[6] = hData[INDEX_VERSION_MINOR];
            _FileProductCode = hData[INDEX_PRODUCT_CODE];
            sendData[7] = hData[INDEX_PRODUCT_CODE];
            sendData[8] = hData[INDEX_RELEASE_MONTH];
            sendData[9] = hData[INDEX_RELEASE_DAY];
            sendData[10] = hData[INDEX_RELEASE_YEAR];

            // Send length in  PHY pages of transmitted data
            UInt16 pageCount = (UInt16)(fData.Length / 528);
            // High byte first, so 300 pages become 0x01 then 0x2C.
            sendData[11] = (Byte)(pageCount / 0x100);
            sendData[12] = (Byte)(pageCount % 0x100);

            // Send CRC of all bytes following CRC in header
            UInt16 tempU = crc.getMessageCrc(fData, (UInt32)fData.Length, 0);
            sendData[13] = (Byte)(tempU / 0x100);
            sendData[14] = (Byte)(tempU % 0x100);

            // Clear rest of array
            for (int i = 15; i < 63; i++)
                sendData[i] = 0;

            int timeOut = 0;

            // now read response
            Byte[] rxData = new Byte[65];

            AtmelHIDwrapper.WriteData(sendData);
            while (timeOut < 5)
            {
                if (AtmelHIDwrapper.ReadData(rxData))
                {
                    // Any reply ends the wait; it succeeds only if byte 4 echoes the product code
                    // just sent.
                    if (_FileProductCode == rxData[INDEX_RESPONSE_PRODUCT_CODE])
                        return WAS_SUCCESSFUL;
                    else
                        return ERROR_INVALID_PRODUCT_CODE;
                }
                Thread.Sleep(200);
                timeOut++;
            }

            // No reply came after 5 polls.
            return ERROR_NO_CONNECTION;
        }

        /// <summary>
        /// Sends each full page as 9 reports of 64 bytes (576 bytes): 528 data bytes, a 2 byte page
        /// number, a 2 byte CRC over those 530 bytes, and 44 zero bytes. The writes get no
        /// acknowledgement, and the method returns WAS_SUCCESSFUL once all pages are written.
        /// </summary>
        static int SendFileData(ref Byte[] fData)
        {
            UInt16 pageNumber = 0;
            Byte dataPacket = 0;

            UInt16 pageCount = (UInt16)(fData.Length / 528);

            Byte[] sendData = new Byte[BYTES_PER_TRANSFER_PACKET];
            Byte[] phyPagedata = new Byte[(9 * BYTES_PER_TRANSFER_PACKET)];

            FileUploadStatusArgs myArgs = new FileUploadStatusArgs();

            UInt16 tempU;

            Array.Clear(phyPagedata, 0, (9 * BYTES_PER_TRANSFER_PACKET));

            for (pageNumber = 0; pageNumber < pageCount; pageNumber++)
            {
                // Put this PHY page of data into buffer first
                Array.Copy(fData, (pageNumber * 528), phyPagedata, 0, 528);
                // Page number high byte first, then low byte.
                phyPagedata[528] = (byte)(pageNumber / 256);
                phyPagedata[529] = (byte)(pageNumber % 256);
                // The CRC covers the 528 data bytes plus the 2 page number bytes and is stored
                // high byte first at 530 and 531.
                tempU = crc.getMessageCrc (phyPagedata, 530, 0);
                phyPagedata[530] = (byte)(tempU / 256);
                phyPagedata[531] = (byte)(tempU % 256);
     
                for (dataPacket = 0; dataPacket < 9; dataPacket++)
                {
                    Array.Copy(phyPagedata, (dataPacket * BYTES_PER_TRANSFER_PACKET), sendData, 0, BYTES_PER_TRANSFER_PACKET);
                    AtmelHIDwrapper.WriteData(sendData);
                }

                // Status text counts from 1, so the first page reports "Uploading page 1 of N".
                myArgs.Status = ("Uploading page " + (pageNumber + 1).ToString() + " of " + pageCount.ToString());
                Application.DoEvents();
                OnFileUploadStatusChanged(myArgs);

            }
            myArgs.Status = ("Initializing Pattern Generator...");
            Application.DoEvents();
            OnFileUploadStatusChanged(myArgs);

            // A fixed one second pause after the last page before returning.
            Thread.Sleep(1000);
            Application.DoEvents();

            return WAS_SUCCESSFUL;
        }

        /// <summary>
        /// Background reader thread, shared by CreateReceiveThread and DestroyReceiveThread.
        /// </summary>
        static Thread rdThread = null;

        /// <summary>
        /// Starts the existing thread if it is not running; otherwise creates and starts a new
        /// background thread.
        /// </summary>
        static void CreateReceiveThread()
        {
            if (rdThread != null)
            {
                if (rdThread.ThreadState != ThreadState.Running)
                    rdThread.Start();
            }
            else
            {
                rdThread = new Thread(new ThreadStart(ReadThread));
                rdThread.IsBackground = true;
                rdThread.Start();
            }
        }

        static void DestroyReceiveThread()
        {
            // Abort ends ReadThread's endless loop, and clearing the field makes the next
            // CreateReceiveThread build a new thread.
            if (rdThread != null)
                rdThread.Abort();

            rdThread = null;
        }

        /// <summary>
        /// Reads and discards incoming reports forever; it ends only through Abort in
        /// DestroyReceiveThread or when the process exits, since it is a background thread.
        /// </summary>
        static void ReadThread()
        {
            Byte[] rxData = new Byte[65];
            while (true)
            {
                AtmelHIDwrapper.ReadData(rxData);
                Thread.Sleep(1);
            }
        }

        public static bool CheckCRC(Byte[] fArray)
        {
            // Checks the CRC over everything after the 16 byte header against the big-endian value
            // stored at INDEX_CRC1 and INDEX_CRC2. A file too short to hold the header fails.
            if (fArray.Length < FileUpload.INDEX_START_OF_FILE)
                return false;

            // Uses the same body split as UploadFileProc, so this CRC equals the one
            // SendHeaderPacket sends.
            Byte[] dataForCrc = new Byte[fArray.Length - FileUpload.INDEX_START_OF_FILE];
            Array.Copy(fArray, FileUpload.INDEX_START_OF_FILE, dataForCrc, 0, dataForCrc.Length);

            UInt16 tempU = crc.getMessageCrc(dataForCrc, (UInt32)dataForCrc.Length, 0);
            // Big-endian split: a CRC of 0x1234 must be stored as 0x12 at INDEX_CRC1 and 0x34 at
            // INDEX_CRC2.
            Byte crcByte1 = (Byte)(tempU / 0x100);
            Byte crcByte2 = (Byte)(tempU % 0x100);

            if ((fArray[FileUpload.INDEX_CRC1] == crcByte1) && (fArray[FileUpload.INDEX_CRC2] == crcByte2))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Replaces fArray with a new array holding the whole file. Read may return fewer bytes
        /// than asked, so the loop keeps filling the rest of the buffer until the file length is
        /// reached.
        /// </summary>
        public static void OpenFileAndFillArray(string file, ref Byte[] fArray)
        {
            int count = 0;
            int remainder = 0;
            int bytesRead = 0;

            FileStream fil = File.OpenRead(file);
            bytesRead = (int)fil.Length;
            fArray = new Byte[bytesRead];
            remainder = bytesRead;
            while (count < bytesRead)
            {
                int bytesJustRead = fil.Read(fArray, count, remainder);
                remainder = remainder - bytesJustRead;
                count = count + bytesJustRead;
            }
            fil.Close();
        }

        /// <summary>
        /// Byte 2 of the header must equal the product code the device reports.
        /// </summary>
        public static bool CheckProductCode(Byte[] fArray, Byte deviceProductCode)
        {
            if (fArray[FileUpload.INDEX_PRODUCT_CODE] == deviceProductCode)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Accepts only a strictly newer file. The device minor comes as two nibbles joined into
        /// one byte, so parts 1 and 5 give 0x15: a file at 2.0x16 passes against device 2.1.5,
        /// while 2.0x15 is refused as equal.
        /// </summary>
        public static bool CheckMajorMinor(Byte[] fArray, Byte deviceMajor, Byte deviceMinor1, Byte deviceMinor2)
        {
            Byte fileMajor = fArray[FileUpload.INDEX_VERSION_MAJOR];
            Byte fileMinor = fArray[FileUpload.INDEX_VERSION_MINOR];

            Byte deviceMinor = (Byte)((deviceMinor1 << 4) | deviceMinor2);

            if ((fileMajor > deviceMajor) || ((fileMajor == deviceMajor) && (fileMinor > deviceMinor)))
                return true;
            else
                return false;
        }
        
        /// <summary>
        /// Reads the file into fArray, then runs the checks in the order CRC, product code,
        /// version, and returns the first failing code. fArray keeps the file contents even when a
        /// check fails.
        /// </summary>
        public static int ValidateFile(string file,ref Byte[] fArray, Byte deviceProductCode,
                                        Byte deviceMajor, Byte deviceMinor1, Byte deviceMinor2)
        {
            OpenFileAndFillArray(file, ref fArray);

            if(CheckCRC(fArray) == false)
                 return ERROR_CRC_SOURCE_FILE;

            if (CheckProductCode(fArray, deviceProductCode) == false)
                 return ERROR_INVALID_PRODUCT_CODE;

            if (CheckMajorMinor(fArray, deviceMajor, deviceMinor1, deviceMinor2) == false)
                 return ERROR_FILE_INVALID_VERSION;
                     
             return WAS_SUCCESSFUL;


        }
        
        /// <summary>
        /// Uses the same 528 byte page division as the upload code.
        /// </summary>
        static UInt16 GetPageCountFromFileSize(int fSize)
        {

            return ((UInt16)(fSize / 528));
        }
        
        public static String GetProductNameFromProductCode(int ProductCode)
        {
            switch (ProductCode)
            {
                case PRODUCT_DV_229_230:
                    return "DV-229/230 v1";

                default:
                    return "Invalid Product Code";
            }
        }
        
        /// <summary>
        /// Sends a settings request and rebuilds the device's nibble-encoded reply into
        /// DeviceSettings, which needs at least 49 bytes. Returns false if no device is found, a
        /// reply packet times out, or the frame markers do not match.
        /// </summary>
        public static bool GetSettings(ref Byte[] DeviceSettings)
        {
            int index = 0;
            int timeOut = 0;
            Byte[] sendData = new Byte[BYTES_PER_TRANSFER_PACKET];
            Byte[] receiveData = new Byte[TOTAL_SETTINGS_TRANSFER_LENGTH];

            if (!AtmelHIDwrapper.FindHIDdevice())
                return false;

            Byte[] rdData = new Byte[65];

            // Request Settings data
            sendData[0] = 0x99;
            sendData[1] = 0xAA;
            sendData[2] = 0x66;
            sendData[3] = 0x55;
            sendData[4] = COMMAND_TRANSFER_SERIAL_DATA; // COMMAND
            sendData[5] = 0x01;                         // requesting
            sendData[6] = QUERY_SETTINGS_DATA;          // requesting settings

            // Clear rest of array
            for (index = 7; index < BYTES_PER_TRANSFER_PACKET; index++) sendData[index] = 0;

            AtmelHIDwrapper.WriteData(sendData);

            // The device answers with two 64 byte packets, 128 bytes in all. Each packet is given
            // about 21 polls of 200 ms, roughly 4 seconds. On timeout the device is closed and false
            // is returned.
            for (index = 0; index < TOTAL_SETTINGS_RECEIVE_TRANSFER_PACKETS; index++)
            {
                timeOut = 0;
                while (!AtmelHIDwrapper.ReadData(rdData))
                {
                    if (timeOut++ > 20)
                    {
                        AtmelHIDwrapper.CloseDevice();
                        return false;
                    }

                    Thread.Sleep(200);
                }
                // Only the first 64 bytes of each 65 byte read are kept; they are stacked into
                // receiveData at offsets 0 and 64.
                Array.Copy(rdData, 0, receiveData, (index * BYTES_PER_TRANSFER_PACKET), BYTES_PER_TRANSFER_PACKET);
            }
            AtmelHIDwrapper.CloseDevice();

            // The start and end markers of the settings frame stand at positions 0 and 99 (49
            // settings times 2 plus 1).
            if ((receiveData[0] == SETTINGS_DATA_START_CHAR) && (receiveData[99] == SETTINGS_DATA_END_CHAR))
            {
                for (index = 0; index < SETTINGS_FILE_SIZE; index++)
                {
                    // Rebuilds each byte from a high nibble at 2i+1 and a low nibble at 2i+2, so
                    // 0x0A and 0x05 give 0xA5.
                    DeviceSettings[index] = (byte)((receiveData[(2 * index) + 1] << 4) | (receiveData[(2 * index) + 2]));
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Mirrors GetSettings: each settings byte is split into two nibble bytes framed by the
        /// start and end markers. The 100 bytes go out in two reports whose bytes 6 to 63 carry the
        /// data. Returns 0 when no device is found and 1 otherwise; the writes get no
        /// acknowledgement.
        /// </summary>
        public static int SendSettings(Byte[] DeviceSettings)
        {
            int index = 0;
            
            if (!AtmelHIDwrapper.FindHIDdevice())
                return 0;

            Byte[] sendData = new Byte[BYTES_PER_TRANSFER_PACKET];

            // Now we can fill the WRITE Buffers
            sendData[0] = 0x99; // PC ID
            sendData[1] = 0xAA;
            sendData[2] = 0x66;
            sendData[3] = 0x55;

            sendData[4] = COMMAND_TRANSFER_SERIAL_DATA; // going to send settings
            sendData[5] = 0x3A;                         // send settings starting

            // Packet should now contain all settings, then also a start and stop char

            int dataIndex = 0;
            Byte[] dataConverted = new Byte[SETTINGS_TRANSFER_LENGTH];
            dataConverted[0] = SETTINGS_DATA_START_CHAR;          // first word
            dataConverted[99] = SETTINGS_DATA_END_CHAR;           // last word
            for (index = 0; index < SETTINGS_FILE_SIZE; index++)
            {
                // 0xA5 becomes 0x0A at 2i+1 and 0x05 at 2i+2, the layout GetSettings decodes.
                dataConverted[(index * 2) + 1] = (Byte)((DeviceSettings[index] & 0xf0) >> 4);
                dataConverted[(index * 2) + 2] = (Byte)(DeviceSettings[index] & 0x0f);
            }


            // dataIndex carries over between the two loops: the first report takes frame bytes 0
            // to 57, and the second takes 58 to 99 followed by 16 zero bytes.
            for (index = 6; index < BYTES_PER_TRANSFER_PACKET; index++)
            {
                if (dataIndex < SETTINGS_TRANSFER_LENGTH)
                {
                    sendData[index] = dataConverted[dataIndex++];
                }
                else
                {
                    sendData[index] = 0;
                }
                
            }
            AtmelHIDwrapper.WriteData(sendData);

            // A 100 ms pause separates the two reports; bytes 0 to 5 of the buffer stay unchanged
            // for the second one.
            Thread.Sleep(100);
            for (index = 6; index < BYTES_PER_TRANSFER_PACKET; index++)
            {
                if (dataIndex < SETTINGS_TRANSFER_LENGTH)
                {
                    sendData[index] = dataConverted[dataIndex++];
                }
                else
                {
                    sendData[index] = 0;
                }

            }
            AtmelHIDwrapper.WriteData(sendData);
            AtmelHIDwrapper.CloseDevice();
            return 1;
        }
    }

    /// <summary>
    /// Carries the progress text that SendFileData raises through FileUploadStatusChanged.
    /// </summary>
    public class FileUploadStatusArgs : EventArgs
    {
        public String Status;
    }

    /// <summary>
    /// Signature of FileUploadStatusChanged handlers.
    /// </summary>
    public delegate void FileUploadStatusHandler(FileUploadStatusArgs fa);
}
