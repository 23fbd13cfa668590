// Stand-in for AtmelHIDwrapper, the USB HID link to the pattern generator, and for the device
// behind it, which cannot be had here. It answers FileUpload's packets as one device of product
// code PRODUCT_DV_229_230 would; nothing goes over USB.
using System;
using System.Collections.Generic;
using PatternGenControlPanel;

namespace EseWindowsControlLibrary
{
    static class AtmelHIDwrapper
    {
        static Byte productCode = FileUpload.PRODUCT_DV_229_230;
        static Byte versionMajor = 1;
        static Byte versionMinor1 = 0;
        static Byte versionMinor2 = 0;

        // 49 zero settings between the start and end markers
        static Byte[] settingsFrame = NewSettingsFrame();
        static Byte[] incomingFrame = new Byte[2 * 58];
        static int incomingCount = 0;

        // Version taken from an upload header once all of its page packets have arrived
        static Byte uploadMajor = 0;
        static Byte uploadMinor = 0;
        static int uploadPacketsLeft = 0;

        static Queue<Byte[]> replies = new Queue<Byte[]>();

        static Byte[] NewSettingsFrame()
        {
            Byte[] frame = new Byte[FileUpload.SETTINGS_TRANSFER_LENGTH];
            frame[0] = FileUpload.SETTINGS_DATA_START_CHAR;
            frame[frame.Length - 1] = FileUpload.SETTINGS_DATA_END_CHAR;
            return frame;
        }

        public static bool FindHIDdevice()
        {
            return true;
        }

        public static void CloseDevice()
        {
            replies.Clear();
        }

        /// <summary>
        /// Copies the next waiting 64 byte reply into buffer; false when none waits.
        /// </summary>
        public static bool ReadData(Byte[] buffer)
        {
            if (replies.Count == 0)
                return false;
            Array.Copy(replies.Dequeue(), buffer, FileUpload.BYTES_PER_TRANSFER_PACKET);
            return true;
        }

        public static void WriteData(Byte[] data)
        {
            // Page packets of an upload carry no prefix, so they are counted before anything else
            if (uploadPacketsLeft > 0)
            {
                uploadPacketsLeft--;
                if (uploadPacketsLeft == 0)
                {
                    versionMajor = uploadMajor;
                    versionMinor1 = (Byte)(uploadMinor >> 4);
                    versionMinor2 = (Byte)(uploadMinor & 0x0F);
                }
                return;
            }

            if (data[0] != 0x99 || data[1] != 0xAA || data[2] != 0x66 || data[3] != 0x55)
                return;

            Byte[] reply = new Byte[FileUpload.BYTES_PER_TRANSFER_PACKET];
            switch (data[4])
            {
                case FileUpload.COMMAND_QUERY_PRODUCT_INFO:
                    reply[4] = productCode;
                    reply[5] = versionMajor;
                    reply[6] = versionMinor1;
                    reply[7] = versionMinor2;
                    replies.Enqueue(reply);
                    break;

                case FileUpload.COMMAND_UPLOAD_FILE:
                    reply[FileUpload.INDEX_RESPONSE_PRODUCT_CODE] = productCode;
                    replies.Enqueue(reply);
                    if (data[7] == productCode)
                    {
                        uploadMajor = data[5];
                        uploadMinor = data[6];
                        uploadPacketsLeft = ((data[11] << 8) | data[12]) * 9;
                    }
                    break;

                case FileUpload.COMMAND_TRANSFER_SERIAL_DATA:
                    if (data[5] == 0x01 && data[6] == FileUpload.QUERY_SETTINGS_DATA)
                    {
                        // The 100 byte frame goes out in two packets, the second zero-padded
                        Array.Copy(settingsFrame, reply, FileUpload.BYTES_PER_TRANSFER_PACKET);
                        replies.Enqueue(reply);
                        reply = new Byte[FileUpload.BYTES_PER_TRANSFER_PACKET];
                        Array.Copy(settingsFrame, FileUpload.BYTES_PER_TRANSFER_PACKET, reply, 0,
                                   settingsFrame.Length - FileUpload.BYTES_PER_TRANSFER_PACKET);
                        replies.Enqueue(reply);
                    }
                    else if (data[5] == 0x3A)
                    {
                        // A frame comes in bytes 6 to 63 of two packets; the first starts with the start marker
                        if (data[6] == FileUpload.SETTINGS_DATA_START_CHAR)
                            incomingCount = 0;
                        Array.Copy(data, 6, incomingFrame, incomingCount, 58);
                        incomingCount += 58;
                        if (incomingCount == incomingFrame.Length)
                        {
                            Array.Copy(incomingFrame, settingsFrame, settingsFrame.Length);
                            incomingCount = 0;
                        }
                    }
                    break;
            }
        }
    }
}
