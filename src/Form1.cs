/*
 * Drives a meter over a serial port and lists its stored blood test records in a grid. On load,
 * GetPort finds the port name from the driver's registry entries and the port is opened. Upload
 * Data sends a handshake, and port_DataReceived then runs a chain: each good 11-byte reply sends
 * the next command (serial number, set clock, read all records) and sets OPCode, which decides how
 * the next reply is read. Records become grid rows through ShowRecord, status lines go to the list
 * box through ShowMessage, and the grid can be saved as CSV.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;


namespace HB201
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// SerialPort with an extra public Name field; the form's own port, spCom, is a plain
        /// SerialPort.
        /// </summary>
        public class MySerialPort : SerialPort
        {
            public string Name;
        }

        private delegate void HandleInterfaceUpdateDelegate(string text);
		
        private delegate void ShowRecordCallBack(string myStr1, string myStr2, string myStr3, string myStr4, string myStr5);  //委派給顯示dgrdBG1使用
        private delegate void ShowMessageCallBack(string myStr);  //委派給顯示listbox使用

        private int MCount;
        private int MNowno;
        private bool IsComport = false; //是否有Comport
        private bool Ustart = false;
        private int SID;
        /// <summary>
        /// 0 while waiting for the reply to the handshake; otherwise the command last sent (0x0F,
        /// 0x16 or 0x0C), which decides how port_DataReceived reads the next frame whose checksum
        /// passes.
        /// </summary>
        private int OPCode;
        /// <summary>
        /// Running sum of frame bytes 1 to 9, cleared when a frame reaches index 10; whether a
        /// frame is accepted is decided by CheckMeterToPCChecksum instead.
        /// </summary>
        private int Checksum;
        /// <summary>
        /// Decoders read indices 2 to 9, and index 10 is the checksum.
        /// </summary>
        private byte[] RData = new byte[11];  //建立儲存接受資料的陣列
        /// <summary>
        /// Index where the next byte goes, 0 to 10; 11 means the last frame is complete and bytes
        /// are skipped until an 0xDD header.
        /// </summary>
        private int RDataCount; //計算從Zoom收到的資料數
        private HandleInterfaceUpdateDelegate interfaceUpdateHandle;
       
        public Form1()
        {            
            InitializeComponent();
        }
     
        private void Form1_Load(object sender, EventArgs e)
        {
            // GetPort also sets the port name and buffer size, which must happen before Open; an
            // empty result leaves the port closed and IsComport false, so the buttons skip all
            // serial writes.
            if (GetPort() != "")
            {
                ShowMessage("Comport Connected!");
                spCom.Open();
                IsComport = true;                 
            }
            else
            {
                ShowMessage("Comport Error!");
            }           
        }


        private void btnReceiveAll_Click(object sender, EventArgs e)
        {
            if (IsComport == true)
            {
                // Restarting at OPCode 0 and index 0 makes the meter's reply to this handshake
                // land at RData 0 to 6.
                OPCode = 0;
                RDataCount = 0;
                byte[] SendData = new byte[] { 0x55, 0x01, 0xBB, 0X11, 0x0D, 0x0A };
                // Removing before adding keeps exactly one subscription however often the button
                // is pressed, so each byte is parsed once.
                spCom.DataReceived -= new SerialDataReceivedEventHandler(port_DataReceived);
                spCom.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
                spCom.Write(SendData, 0, 6);
            }
            else
            {
                MessageBox.Show("Please inatall cable driver or plug cable ", "Comport Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }           
        }


        /// <summary>
        /// SerialPort raises this on a worker thread, not the UI thread, so all output goes through
        /// ShowMessage and ShowRecord. RData and RDataCount persist between calls, so one frame may
        /// arrive split over several events.
        /// </summary>
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            timer1.Enabled = false;
            Thread.Sleep(0);

            // Reads whatever has arrived so far; n can be less or more than one frame.
            int n = spCom.BytesToRead;
            byte[] InputBuf = new byte[n];
            spCom.Read(InputBuf, 0, n);

            for (int i = 0; i <= n - 1; i++)
            {
                // The test runs before the byte is stored, so it fires when an eighth byte arrives
                // after the seven handshake bytes. Setting the index to 10 makes that byte end a
                // frame, after which parsing waits for an 0xDD header in the barcode reply.
                if (RDataCount == 7 && OPCode == 0)
                {
                    Array.Clear(RData, 0, 11);
                    RDataCount = 10;
                    ShowMessage("Metet Connected");
                    ReadBarcode();
                }
                
                System.Int32 OneByte = InputBuf[i];
                // A meter-to-PC frame starts only at an 0xDD byte that arrives after the previous
                // frame reached index 10, and any other byte after that frame is dropped. Index 10
                // holds its checksum and ends it.
                if (OneByte == 0xDD && RDataCount > 10)
                {
                    RDataCount = 0;
                    Array.Clear(RData, 0, 11);
                }
                if (RDataCount > 10) continue;
                RData[RDataCount] = InputBuf[i];             
                // Index 0 is left out of the running sum.
                if (RDataCount > 0 & RDataCount < 10)
                {
                    Checksum = Checksum + RData[RDataCount];                            
                }
                else if (RDataCount == 10)
                {                   
                    // A bad checksum drops the frame without a message, but Checksum is still
                    // reset and the index still moves to 11.
                    if (CheckMeterToPCChecksum(RData) == true)
                    {
                        // The first two branches send the next command from inside this handler,
                        // so the chain continues without user input.
                        if (OPCode == 0x0F)  //讀取Barcode
                        {
                            // Bytes 2 to 9 are read as eight characters, one per byte.
                            string serialNumber = "";
                            for (int k = 2; k < 10; k++)
                            {
                                serialNumber = serialNumber + Convert.ToChar(RData[k]);
                            }
                            ShowMessage("SN:" + serialNumber);
                            SetMeterTime();
                        }
                        else if (OPCode == 0x16)  //設定量測儀時間
                        {
                            ShowMessage("Set Time ok!");
                            GetAllRecord(); 
                        }
                        else if (OPCode == 0x0C)  //讀取血紅素檢測資料，顯示於DataGridView中
                        {
                            // Example: bytes 2 to 7 of 0x53, 100, 140, 0x78, 0x69, 0x3A give month
                            // 3, control 1, hct 401, hb 140, minute 30, hour 9, year 19 and day 7.
                            int month = RData[2] & 0x0F;
                            int control = (RData[2] & 0x30) >> 4;  //控制液{Y/N}

                            // hct is 10 bits: RData[3] gives the high eight, bits 6 and 7 of
                            // RData[2] the low two.
                            int hct = (RData[3] * 4) + ((RData[2] & 0xC0) >> 6);

                            // hb is 10 bits: bits 0 and 1 of RData[5] are the high two, RData[4]
                            // the low eight, so 0 to 1023 tenths.
                            int hb = ((RData[5] & 0x03) * 256) + RData[4];

                            int minute = (RData[5] & 0xFC) >> 2;

                            int hour = RData[6] & 0x1F;//小時(0-23)  
                            // Year is 6 bits, 0 to 63: the top three bits of RData[6] are its low
                            // part, the bottom three of RData[7] its high part; it is shown as
                            // given, with no century added.
                            int year = ((RData[6] & 0xE0) >> 5) + (RData[7] & 0x07) * 8; //年

                            int day = (RData[7] & 0xF8) >> 3;

                            // For example 19/3/7, with no zero padding.
                            string date = year + "/" + month + "/" + day;//setting-"Rdate"

                            // Minutes are not zero-padded, so 9:05 appears as 9:5.
                            string time = hour + ":" + minute;//setting-"Rtime"

                            string ctl = "N";
                            // Values come in tenths and ToString uses the current culture and
                            // drops trailing zeros: 140 gives 14, 401 gives 40.1.
                            string hbText = Convert.ToString(Math.Round(Convert.ToDouble(hb) / 10, 2, System.MidpointRounding.AwayFromZero));
                            string hctText = Convert.ToString(Math.Round(Convert.ToDouble(hct) / 10, 2, System.MidpointRounding.AwayFromZero));
                            // Only control value 1 shows Y; 0, 2 and 3 all show N.
                            if (control ==1) ctl = "Y";

                            // Records with hb of 500 tenths or more are neither shown nor logged.
                            if (hb < 500)
                            {
                                ShowRecord(date, time, ctl, hbText, hctText); //顯示於DataGridView

                                ShowMessage(" Update Value: HB=" + hbText);
                            }
                        }
                    }
                    Checksum = 0;
                }
                // After index 10 this sets the count to 11; skipped bytes never reach this line,
                // so it stays at 11 until the next 0xDD.
                RDataCount = RDataCount + 1;
            }   
        }//資料接收完畢


        private void ReadBarcode()
        {

            // PC-to-meter frames are 0xAA, the command, eight data bytes, then the low byte of the
            // sum of bytes 1 to 9; with all-zero data that sum is the command itself.
            byte[] SendData = new byte[] { 0xAA, 0x0F, 0, 0, 0, 0, 0, 0, 0, 0, 0x0F };
            spCom.Write(SendData, 0, 11);
            OPCode = 0x0F;
        }

        private void SetMeterTime()
        {
            // The year goes out as an offset from 2000, so 2019 is sent as 19.
            byte myYear = Convert.ToByte(DateTime.Now.Year - 2000);
            byte myMonth = Convert.ToByte(DateTime.Now.Month);
            byte myDay = Convert.ToByte(DateTime.Now.Day);
            byte myHour = Convert.ToByte(DateTime.Now.Hour);
            byte myMinute = Convert.ToByte(DateTime.Now.Minute);
            byte mySecond = Convert.ToByte(DateTime.Now.Second);

            // 22 is the command 0x16; for year offset 19, month 3, day 7 and time 9:30:15 the byte
            // is 22+19+3+7+9+30+15 = 105.
            int myChecksum = 22 + (DateTime.Now.Year - 2000) + DateTime.Now.Month + DateTime.Now.Day + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second;
            byte[] SendData = { 0xAA, 0x16, myYear, myMonth, myDay, myHour, myMinute, mySecond, 0, 0, Convert.ToByte(myChecksum) };
            spCom.Write(SendData, 0, 11);
            OPCode = 0x16;
        }



        private void GetAllRecord()
        {
            byte[] SendData = new byte[] { 0xAA, 0x10, 0, 0, 0, 0, 0, 0, 0, 0, 0x10 };
            spCom.Write(SendData, 0, 11);
            // Sends command 0x10 but sets OPCode 0x0C, so every later frame that passes its
            // checksum is decoded as one record until another command is sent.
            OPCode = 0x0C;
        }

        /// <summary>
        /// Waits until at least intByteLength bytes are buffered or milliSecondInterval
        /// milliseconds have passed, pumping UI messages with DoEvents meanwhile; an exception is
        /// written to the console and ends the wait.
        /// </summary>
        private void DelayForDeviceReply(int intByteLength, int milliSecondInterval)
        {
            try
            {
                int intTickCountOnStarted = Environment.TickCount;

                do
                {
                    Application.DoEvents();

                    if ((Environment.TickCount - intTickCountOnStarted) >= milliSecondInterval)
                    {
                        break;
                    }
                } while (spCom.BytesToRead < intByteLength);
            }
            catch (Exception ex)
            {
                Console.Write(ex);
            }
        }


        /// <summary>
        /// Sums every byte except the first and last and compares the low eight bits with the last
        /// byte; for RData that is bytes 1 to 9 against byte 10, so a sum of 0x1F4 needs 0xF4.
        /// </summary>
        private bool CheckMeterToPCChecksum(byte[] bytArray)
        {
            bool bln = false;
            int SummationResult = 0;
            for (int i = 1; i < bytArray.Length - 1; i++)
            {
                SummationResult = SummationResult + bytArray[i];
            }
            byte bytResult = Convert.ToByte(SummationResult & 0xFF);
            if (bytArray[bytArray.Length - 1] == bytResult)
            {
                bln = true;
            }

            return bln;
        }

        private void btnExcel_Click(object sender, EventArgs e)
        {
            DateTime dt = DateTime.Now;
            saveFileDialog1.FileName = String.Format("{0:yyMMddHHmmss}", dt) + ".csv";
            if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string localFilePath = saveFileDialog1.FileName;
                FileStream fs = new FileStream(localFilePath, FileMode.Create, FileAccess.Write);
                StreamWriter m_streamWriter = new StreamWriter(fs, System.Text.Encoding.Default);
                m_streamWriter.WriteLine("Date,Time,Control,HB(g/dL),HCT(%)");

                int rowcount = 0;
                int columncount = 0;
                string strvalue = "";
                // Every cell is written in grid column order, each followed by a comma, so lines
                // end with a trailing comma and values are not quoted; an empty cell becomes an
                // empty field.
                for (rowcount = 0; rowcount <= DGBG.RowCount - 1; rowcount++)
                {
                    for (columncount = 0; columncount <= DGBG.ColumnCount - 1; columncount++)
                    {
                        DataGridViewCell cell = DGBG[columncount, rowcount];
                        strvalue = strvalue + cell.Value + ",";
                    }
                    m_streamWriter.WriteLine(strvalue);
                    strvalue = "";

                }
                // Closing the writer also closes the FileStream under it.
                m_streamWriter.Close();
                MessageBox.Show("   Flie Saved   ", "Output Excel", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            // Command 0x60 with a checksum byte equal to the command; it is sent twice, and only
            // when the port was opened at load.
            byte[] SendData = new byte[] { 0xAA, 0x60, 0, 0, 0, 0, 0, 0, 0, 0, 0x60 };
            if (IsComport)
            {
                spCom.Write(SendData, 0, 11);
                spCom.Write(SendData, 0, 11);
            }
            this.Hide();
            // Disposing the form passed to Application.Run destroys its window, which ends that
            // message loop.
            this.Dispose();
        }

        private string GetPort()
        {
            // Only NT 6.1 on a 32-bit system switches to the x86 driver's key; every other case,
            // 5.1 and 64-bit 6.1 included, uses this one.
            string SerialKeyName = @"SYSTEM\CurrentControlSet\Services\Ser2pl\Enum";

            OperatingSystem os = Environment.OSVersion;
            switch (os.Platform)
            {
                case PlatformID.Win32NT:
                    switch (os.Version.Major)
                    {
                        case 5:
                            switch (os.Version.Minor)
                            {
                                case 1:
                                    SerialKeyName = @"SYSTEM\CurrentControlSet\Services\Ser2pl\Enum";
                                    ShowMessage("Windows XP");
                                    break;
                            }
                            break;
                        case 6:
                            switch (os.Version.Minor)
                            {
                                case 1:
                                    if (Environment.Is64BitOperatingSystem == false)
                                    {
                                        SerialKeyName = @"SYSTEM\CurrentControlSet\Services\Ser2plx86\Enum";
                                        ShowMessage("Windows7 32bit");
                                    }
                                    else if (Environment.Is64BitOperatingSystem == true)
                                    {
                                        SerialKeyName = @"SYSTEM\CurrentControlSet\Services\Ser2pl\Enum";
                                        ShowMessage("Windows7 64bit");
                                    }
                                    break;
                            }
                            break;
                    }
                    break;
                default:
                    break;
            }

            string rtnValue = string.Empty;
            // Value "0" under the driver's Enum key names the first device instance it serves;
            // that instance's Device Parameters key holds PortName, such as COM3.
            RegistryKey rk1 = Registry.LocalMachine.OpenSubKey(SerialKeyName);
            if (rk1 != null)
            {
                if ((rk1.GetValue("0")) != null)
                {
                    string keyName = (rk1.GetValue("0")).ToString();
                    string rk2_path = @"SYSTEM\CurrentControlSet\Enum\" + keyName + @"\Device Parameters";
                    RegistryKey rk2 = Registry.LocalMachine.OpenSubKey(rk2_path);
                    if (rk2 != null)
                    {
                        rtnValue = rk2.GetValue("PortName").ToString();
                        if (rtnValue != string.Empty)
                        {
                            // ReadBufferSize can no longer be changed once the port is open, which
                            // is why this runs before Form1_Load calls Open.
                            spCom.PortName = rtnValue;
                            spCom.ReadTimeout = 20000;
                            spCom.ReadBufferSize = 14400;
                            spCom.Encoding = System.Text.Encoding.ASCII;
                        }
                        else
                        {
                            spCom.PortName = "";
                        }

                        rk2.Close();
                    }
                }
                rk1.Close();
            }

            // Empty when either key or value "0" is missing, which Form1_Load treats as no port.
            return rtnValue;
        }

        private void ShowRecord(string myStr1, string myStr2, string myStr3,string myStr4, string myStr5) //顯示於dgrdBG1
        {
            // Invoke reruns this on the UI thread and blocks the receiving thread until the row is
            // added.
            if (this.InvokeRequired)
            {
                ShowRecordCallBack callBack = new ShowRecordCallBack(ShowRecord);  //委派
                this.Invoke(callBack, new object[] { myStr1, myStr2, myStr3, myStr4, myStr5});
            }
            else
            {          
                // Arguments fill Date, Time, CTL, HB and Hct in that order.
                DGBG.Rows.Add(myStr1, myStr2, myStr3, myStr4, myStr5);
            }
        }

        private void ShowMessage(string myStr)   //處理委派事件，顯示於listbox中
        {            
            //如果非當前執行緒建立的控制項(UI)，InvokeRequired需要委派呼叫Control.Invoke
            if (this.InvokeRequired)
            {
                ShowMessageCallBack callBack = new ShowMessageCallBack(ShowMessage);  //呼叫委派
                this.Invoke(callBack, new object[] { myStr });
            }
            else
            {
                LBox1.Items.Add(myStr);                
                // Selecting the newest item scrolls the list to it.
                LBox1.SelectedIndex = LBox1.Items.Count - 1;
            }
        }


        /// <summary>
        /// Unlike CheckMeterToPCChecksum, this sums every byte, index 0 included, and returns the
        /// low eight bits.
        /// </summary>
        private byte GenerateChecksum(byte[] bytArray)
        {
            int SummationResult = 0;
            for (int i = 0; i < bytArray.Length; i++)
            {
                SummationResult = SummationResult + bytArray[i];
            }
            byte bytResult = Convert.ToByte(SummationResult & 0xFF);
            return bytResult;
        }

        /// <summary>
        /// Same shutdown as Exit: sends 0x60 twice if the port was opened, then hides and disposes
        /// the form.
        /// </summary>
        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            byte[] SendData = new byte[] { 0xAA, 0x60, 0, 0, 0, 0, 0, 0, 0, 0, 0x60 };
            if (IsComport)
            {
                spCom.Write(SendData, 0, 11);
                spCom.Write(SendData, 0, 11);
            }
            this.Hide();
            this.Dispose();
        }
    }
}
