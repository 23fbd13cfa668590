/*
 * Runs FileUpload against the device behind AtmelHIDwrapper and checks connection and naming, file
 * validation, a full upload with its status events, a settings round trip, and the CRC check
 * value. Firmware files are built into temp files with a correct header, so most cases change one
 * field to get one error code. Device state carries over between tests, because an upload changes
 * the version the device reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EseWindowsControlLibrary;
using PatternGenControlPanel;
using Xunit;

// One class, so the tests never talk to the device at the same time.
public class FileUploadTests
{
    // A firmware file: 16 byte header with version, product code and the payload's CRC, then whole pages
    static String WriteFirmware(Byte major, Byte minor, Byte productCode, int pages)
    {
        // The header takes INDEX_START_OF_FILE bytes and is followed by whole 528 byte pages.
        Byte[] file = new Byte[FileUpload.INDEX_START_OF_FILE + (pages * 528)];
        for (int i = FileUpload.INDEX_START_OF_FILE; i < file.Length; i++)
            file[i] = (Byte)(i * 7);
        Byte[] payload = new Byte[file.Length - FileUpload.INDEX_START_OF_FILE];
        Array.Copy(file, FileUpload.INDEX_START_OF_FILE, payload, 0, payload.Length);
        // XMODEM CRC (start value 0) over the payload only, stored high byte first: 0x31C3 would
        // go in as 0x31 at INDEX_CRC1 and 0xC3 at INDEX_CRC2.
        UInt16 payloadCrc = crc.getMessageCrc(payload, (UInt32)payload.Length, 0);

        file[FileUpload.INDEX_VERSION_MAJOR] = major;
        file[FileUpload.INDEX_VERSION_MINOR] = minor;
        file[FileUpload.INDEX_PRODUCT_CODE] = productCode;
        file[FileUpload.INDEX_CRC1] = (Byte)(payloadCrc / 0x100);
        file[FileUpload.INDEX_CRC2] = (Byte)(payloadCrc % 0x100);

        String path = Path.GetTempFileName();
        File.WriteAllBytes(path, file);
        return path;
    }

    static Byte[] QueryProductInfo()
    {
        Byte[] productInfo = new Byte[6];
        Assert.True(FileUpload.IsConnected(ref productInfo));
        return productInfo;
    }

    [Fact]
    public void ConnectFindsTheDeviceAndNamesIt()
    {
        Byte[] productInfo = QueryProductInfo();

        Assert.Equal(FileUpload.PRODUCT_DV_229_230, productInfo[0]);
        Assert.Equal("DV-229/230 v1", FileUpload.GetProductNameFromProductCode(productInfo[0]));
        Assert.Equal("Invalid Product Code", FileUpload.GetProductNameFromProductCode(0x02));
    }

    [Fact]
    public void ValidateFileChecksCrcProductAndVersion()
    {
        Byte[] info = QueryProductInfo();
        // Packs the two minor digits the device reports into one byte, the way a file header holds
        // them: 3 and 4 become 0x34.
        Byte deviceMinor = (Byte)((info[2] << 4) | info[3]);
        Byte[] fileArray = null;

        // The version comes from the device rather than being assumed, since the upload test can
        // change it; one major above the device's counts as newer.
        String good = WriteFirmware((Byte)(info[1] + 1), 0, info[0], 1);
        Assert.Equal(FileUpload.WAS_SUCCESSFUL, FileUpload.ValidateFile(good, ref fileArray, info[0], info[1], info[2], info[3]));

        Byte[] corrupt = File.ReadAllBytes(good);
        // Flipping one payload bit leaves the stored CRC stale.
        corrupt[FileUpload.INDEX_START_OF_FILE + 100] ^= 0x01;
        File.WriteAllBytes(good, corrupt);
        Assert.Equal(FileUpload.ERROR_CRC_SOURCE_FILE, FileUpload.ValidateFile(good, ref fileArray, info[0], info[1], info[2], info[3]));

        String otherProduct = WriteFirmware((Byte)(info[1] + 1), 0, 0x02, 1);
        Assert.Equal(FileUpload.ERROR_INVALID_PRODUCT_CODE, FileUpload.ValidateFile(otherProduct, ref fileArray, info[0], info[1], info[2], info[3]));

        // Same major and packed minor as the device, so the file is not newer.
        String sameVersion = WriteFirmware(info[1], deviceMinor, info[0], 1);
        Assert.Equal(FileUpload.ERROR_FILE_INVALID_VERSION, FileUpload.ValidateFile(sameVersion, ref fileArray, info[0], info[1], info[2], info[3]));

        // A file shorter than the header is refused, not a crash
        String tooShort = Path.GetTempFileName();
        File.WriteAllBytes(tooShort, new Byte[] { 1, 2, 3 });
        Assert.Equal(FileUpload.ERROR_CRC_SOURCE_FILE, FileUpload.ValidateFile(tooShort, ref fileArray, info[0], info[1], info[2], info[3]));
    }

    [Fact]
    public void UploadFileSendsEveryPageAndReportsEachStatus()
    {
        List<String> statuses = new List<String>();
        FileUploadStatusHandler handler = fa => statuses.Add(fa.Status);
        Byte[] fileArray = null;

        FileUpload.OpenFileAndFillArray(WriteFirmware(7, 0x34, FileUpload.PRODUCT_DV_229_230, 2), ref fileArray);
        // Subscribed only around this upload, so later uploads do not add to this list.
        FileUpload.FileUploadStatusChanged += handler;
        int result = FileUpload.UploadFile(ref fileArray);
        FileUpload.FileUploadStatusChanged -= handler;

        Assert.Equal(0, result);
        // One status per page, numbered from 1, then a final one after the last page.
        Assert.Equal(new[] { "Uploading page 1 of 2", "Uploading page 2 of 2", "Initializing Pattern Generator..." }, statuses);
        // The device takes the header's version once every page has arrived
        Byte[] info = QueryProductInfo();
        // Header minor 0x34 is reported back as the digits 3 and 4.
        Assert.Equal(new Byte[] { 7, 3, 4 }, new[] { info[1], info[2], info[3] });

        FileUpload.OpenFileAndFillArray(WriteFirmware(8, 0, 0x02, 2), ref fileArray);
        // UploadFile also refuses a mismatched product code by itself, without ValidateFile.
        Assert.Equal(FileUpload.ERROR_INVALID_PRODUCT_CODE, FileUpload.UploadFile(ref fileArray));
    }

    [Fact]
    public void SettingsSentAreReadBack()
    {
        Byte[] sent = new Byte[FileUpload.SETTINGS_FILE_SIZE];
        Encoding.ASCII.GetBytes("Studio 4", 0, 8, sent, FileUpload.INDEX_TEXT);
        // Every byte from INDEX_RP188_ENABLE to the end gets a different value, so a shifted or
        // dropped byte fails the comparison.
        for (int i = FileUpload.INDEX_RP188_ENABLE; i < sent.Length; i++)
            sent[i] = (Byte)(i * 5);

        Assert.Equal(1, FileUpload.SendSettings(sent));
        Byte[] read = new Byte[FileUpload.SETTINGS_FILE_SIZE];
        Assert.True(FileUpload.GetSettings(ref read));
        Assert.Equal(sent, read);
    }

    [Fact]
    public void CrcIsXmodem()
    {
        Byte[] message = Encoding.ASCII.GetBytes("123456789");
        // 0x31C3 is the standard XMODEM check value for the ASCII digits 1 to 9.
        Assert.Equal(0x31C3, crc.getMessageCrc(message, (UInt32)message.Length, 0));
    }
}
