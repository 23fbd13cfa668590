/*
 * Gives the pattern generator a one-window front end that sends each button through FileUpload.
 * Connect reads the product info, Update Firmware checks a chosen file against that info before
 * uploading it, and Read and Send Settings move one settings byte array between the device and the
 * form. The text box maps to the array's text span, and each SettingFields entry ties one byte
 * index to a 0 to 255 spin box. Status text, including progress that FileUpload raises during an
 * upload, goes to a label docked at the bottom.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace PatternGenControlPanel
{
    class MainForm : Form
    {
        const String NOT_FOUND = "Pattern generator not found";
        // The text takes the settings bytes from INDEX_TEXT up to the first other setting
        const int TEXT_LENGTH = FileUpload.INDEX_RP188_ENABLE - FileUpload.INDEX_TEXT;
        /// <summary>
        /// Spin boxes per column before wrapping; the 17 fields fill nine rows in the first column
        /// and eight in the second.
        /// </summary>
        const int ROWS = 9;

        /// <summary>
        /// Label and settings byte index for each spin box; settingBoxes[i] belongs to
        /// SettingFields[i], and both read and send walk this table by that same index.
        /// </summary>
        static readonly (String Label, int Index)[] SettingFields =
        {
            ("RP188 Enable", FileUpload.INDEX_RP188_ENABLE),
            ("S352 Enable", FileUpload.INDEX_S352_ENABLE),
            ("CC Enable", FileUpload.INDEX_CC_ENABLE),
            ("Drop Frame", FileUpload.INDEX_DROP_FRAME),
            ("Format", FileUpload.INDEX_FORMAT),
            ("Pattern", FileUpload.INDEX_PATTERN),
            ("Audio Control", FileUpload.INDEX_AUDIO_CONTROL),
            ("Motion", FileUpload.INDEX_MOTION),
            ("Color IRE", FileUpload.INDEX_COLOR_IRE),
            ("Timeburn Position H", FileUpload.INDEX_TIMEBURN_POSITION_H),
            ("Timeburn Position V", FileUpload.INDEX_TIMEBURN_POSITION_V),
            ("Timeburn Mode", FileUpload.INDEX_TIMEBURN_MODE),
            ("Textburn Position H", FileUpload.INDEX_TEXTBURN_POSITION_H),
            ("Textburn Position V", FileUpload.INDEX_TEXTBURN_POSITION_V),
            ("Textburn Mode", FileUpload.INDEX_TEXTBURN_MODE),
            ("DVITC Enable", FileUpload.INDEX_DVITC_ENABLE),
            ("DVITC Gen Line", FileUpload.INDEX_DVITC_GEN_LINE),
        };

        Label statusLabel = new Label();
        TextBox textBox = new TextBox();
        NumericUpDown[] settingBoxes = new NumericUpDown[SettingFields.Length];

        public MainForm()
        {
            Text = "Pattern Generator Control Panel";
            ClientSize = new Size(560, 372);

            AddButton("Connect", 12, ConnectClicked);
            AddButton("Update Firmware...", 142, UpdateFirmwareClicked);
            AddButton("Read Settings", 272, ReadSettingsClicked);
            AddButton("Send Settings", 402, SendSettingsClicked);

            AddLabel("Text", 12, 58);
            textBox.SetBounds(162, 55, 386, 22);
            // Keeps typed text within the TEXT_LENGTH bytes that SendSettingsClicked writes it
            // into.
            textBox.MaxLength = TEXT_LENGTH;
            Controls.Add(textBox);

            for (int i = 0; i < SettingFields.Length; i++)
            {
                // Column comes from i / ROWS and row from i % ROWS: i = 9 lands at x = 292, y =
                // 90, the top of the second column, and the last row, at y = 314, ends above the
                // status label.
                int x = 12 + (i / ROWS) * 280;
                int y = 90 + (i % ROWS) * 28;
                AddLabel(SettingFields[i].Label, x, y + 3);
                settingBoxes[i] = new NumericUpDown();
                // Minimum keeps its default of 0, so every value fits the Byte cast in
                // SendSettingsClicked.
                settingBoxes[i].Maximum = 255;
                settingBoxes[i].SetBounds(x + 150, y, 80, 22);
                Controls.Add(settingBoxes[i]);
            }

            statusLabel.Dock = DockStyle.Bottom;
            statusLabel.Height = 26;
            statusLabel.BorderStyle = BorderStyle.Fixed3D;
            statusLabel.TextAlign = ContentAlignment.MiddleLeft;
            Controls.Add(statusLabel);

            // FileUpload raises this static event with progress text during an upload, so each
            // page shows in the status bar.
            FileUpload.FileUploadStatusChanged += fa => ShowStatus(fa.Status);
        }

        void AddButton(String text, int x, EventHandler clicked)
        {
            Button button = new Button();
            button.Text = text;
            button.SetBounds(x, 12, 120, 30);
            button.Click += clicked;
            Controls.Add(button);
        }

        void AddLabel(String text, int x, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.SetBounds(x, y, 145, 20);
            Controls.Add(label);
        }

        void ShowStatus(String status)
        {
            statusLabel.Text = status;
            // Paint now: an upload keeps the message loop busy between statuses
            Application.DoEvents();
        }

        static String ErrorMessage(int code)
        {
            switch (code)
            {
                case FileUpload.ERROR_CRC_SOURCE_FILE:
                    return "The firmware file is corrupt: its CRC does not match";
                case FileUpload.ERROR_INVALID_PRODUCT_CODE:
                    return "The firmware file is for another product";
                case FileUpload.ERROR_FILE_INVALID_VERSION:
                    return "The firmware file is not newer than the pattern generator's firmware";
                case FileUpload.ERROR_NO_CONNECTION:
                    return NOT_FOUND;
                default:
                    // Any other code is shown as two hex digits, so 5 gives 0x05.
                    return "Firmware update failed with error 0x" + code.ToString("X2");
            }
        }

        /// <summary>
        /// Byte 0 of the info is the product code and byte 1 the major version; bytes 2 and 3 are
        /// printed side by side, so 1, 3, 4 shows as v1.34.
        /// </summary>
        void ConnectClicked(object sender, EventArgs e)
        {
            Byte[] productInfo = new Byte[6];

            if (FileUpload.IsConnected(ref productInfo))
                ShowStatus(FileUpload.GetProductNameFromProductCode(productInfo[0]) + ", firmware v" +
                           productInfo[1] + "." + productInfo[2] + productInfo[3]);
            else
                ShowStatus(NOT_FOUND);
        }

        /// <summary>
        /// The connection check supplies the device's product code and version, and ValidateFile
        /// checks the file against them. UploadFile runs only if that passed, and it sends the same
        /// fileArray that ValidateFile received by reference.
        /// </summary>
        void UpdateFirmwareClicked(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;

            Byte[] productInfo = new Byte[6];
            if (!FileUpload.IsConnected(ref productInfo))
            {
                ShowStatus(NOT_FOUND);
                return;
            }

            Byte[] fileArray = null;
            int result = FileUpload.ValidateFile(dialog.FileName, ref fileArray, productInfo[0],
                                                 productInfo[1], productInfo[2], productInfo[3]);
            if (result == FileUpload.WAS_SUCCESSFUL)
                result = FileUpload.UploadFile(ref fileArray);

            if (result == FileUpload.WAS_SUCCESSFUL)
                ShowStatus("Firmware updated");
            else
                ShowStatus(ErrorMessage(result));
        }

        void ReadSettingsClicked(object sender, EventArgs e)
        {
            Byte[] settings = new Byte[FileUpload.SETTINGS_FILE_SIZE];

            if (!FileUpload.GetSettings(ref settings))
            {
                ShowStatus("Could not read settings");
                return;
            }

            // The text fills a fixed span from INDEX_TEXT, and zero bytes after it are padding, so
            // TrimEnd drops them.
            textBox.Text = Encoding.ASCII.GetString(settings, FileUpload.INDEX_TEXT, TEXT_LENGTH).TrimEnd('\0');
            for (int i = 0; i < SettingFields.Length; i++)
                settingBoxes[i].Value = settings[SettingFields[i].Index];
            ShowStatus("Settings read");
        }

        void SendSettingsClicked(object sender, EventArgs e)
        {
            // A new array is all zero, so text bytes past the typed text stay zero for the read
            // side to trim, and any byte not named in SettingFields goes out as zero.
            Byte[] settings = new Byte[FileUpload.SETTINGS_FILE_SIZE];

            Encoding.ASCII.GetBytes(textBox.Text, 0, textBox.Text.Length, settings, FileUpload.INDEX_TEXT);
            for (int i = 0; i < SettingFields.Length; i++)
                settings[SettingFields[i].Index] = (Byte)settingBoxes[i].Value;

            // SendSettings returns 0 when it could not reach the device; any other value counts as
            // sent.
            if (FileUpload.SendSettings(settings) == 0)
                ShowStatus(NOT_FOUND);
            else
                ShowStatus("Settings sent");
        }
    }
}
