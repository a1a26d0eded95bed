/*
 * Code-behind for the shrink screen. Show lists the company's items that have stored pictures,
 * largest first, and decodes each one to get its pixel size and, if enabled, a thumbnail. Backup
 * and shrink-all each run on a new thread and report through progressMax, progressCurrent and
 * progressStatus. A one-second DispatcherTimer copies these into the progress bar and status text
 * on the UI thread, until the worker sets dtimerStop. Shrinking depends on Show having run first,
 * because ItemRow decides what to shrink from the Width and Height filled in there.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Input;

using Softone;

namespace RpImageShrink
{
    /// <summary>
    /// Interaction logic for ShrinkControl.xaml
    /// </summary>
    public partial class ShrinkControl : UserControl
    {
        ShrinkModel model;
        XSupport X;
        DispatcherTimer dtimer;
        /// <summary>
        /// These three progress fields are written by the worker threads and read only by
        /// Dtimer_Tick. They are plain fields, not bound properties.
        /// </summary>
        private int progressMax;
        private int progressCurrent;
        private string progressStatus;


        /// <summary>
        /// _fpreset is the C runtime call that reinitializes the floating-point package. The
        /// constructor calls it before any WPF setup.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _fpreset();

        public ShrinkControl()
        {
            _fpreset();
            InitializeComponent();
            
            // Read after InitializeComponent, so the DataContext declared in the markup is already
            // in place.
            model = (ShrinkModel)this.DataContext;
            X = Globals.X;

            dtimer = new DispatcherTimer();
            dtimer.Interval = TimeSpan.FromSeconds(1);
            dtimer.Tick += Dtimer_Tick;
        }

        private bool dtimerStop = false;
        /// <summary>
        /// The values are copied before the stop flag is checked, so the final progress and status
        /// set by the worker are shown once before the timer stops.
        /// </summary>
        private void Dtimer_Tick(object sender, EventArgs e)
        {
            pbprogress.Maximum = progressMax;
            pbprogress.Value = progressCurrent;
            tbStatus.Text = progressStatus;

            if(dtimerStop)
                dtimer.Stop();
        }

        private void bShow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                model.Items.Clear();

                // The size column uses the xdoc data when it is linked and the XTRDOCDATA data
                // otherwise. The list is sorted by that size, largest first.
                string q = @"SELECT M.MTRL, 
                                    M.CODE, 
                                    M.NAME,  
                                    M.MTRCATEGORY, 
                                    M.MTRGROUP, 
                                    XD.linenum
                                    --,COALESCE(D.SODATA, XD.SODATA) as SODATA                                 
                                    ,DATALENGTH(COALESCE(D.SODATA, XD.SODATA)) AS MEGETHOS
                                    , XD.REFOBJID, XD.SOSOURCE, XD.LNUM
                                     FROM MTRL M
                                    JOIN XTRDOCDATA XD ON M.MTRL = XD.REFOBJID AND M.SODTYPE = XD.SOSOURCE AND LNUM = 0
                                    LEFT OUTER JOIN xdoc D ON XD.XDOC = D.XDOC
                                    WHERE(XD.SODATA IS NOT NULL OR D.SODATA IS NOT NULL)
                                    AND M.COMPANY=:1 AND M.SODTYPE=51
                                    ORDER BY DATALENGTH(COALESCE(D.SODATA, XD.SODATA)) DESC";
                using (XTable xt = X.GetSQLDataSet(q,  new object[] { X.ConnectionInfo.CompanyId }))
                {
                    if (xt.Count > 0)
                    {
                        for (int i = 0; i < xt.Count; i++)
                        {
                            ItemRow row = new ItemRow(model.MaxPixels);
                            row.Mtrl = Convert.ToInt32(xt[i, "MTRL"]);
                            row.Code = Convert.ToString(xt[i, "CODE"]);
                            row.Name = Convert.ToString(xt[i, "NAME"]); 
                            row.Datalength = Convert.ToInt32(xt[i, "MEGETHOS"]);

                            model.Items.Add(row);
                        }
                    }
                }

                // A second pass reads each row's bytes from XTRDOCDATA only. A row whose
                // XTRDOCDATA data is null keeps Width and Height at zero, so it is never counted
                // as oversized.
                foreach (ItemRow row in model.Items)
                {
                    using (XTable xt1 = Globals.X.GetSQLDataSet("SELECT SODATA FROM XTRDOCDATA WHERE LNUM=0 AND SOSOURCE=51 AND REFOBJID=:1", new object[] { row.Mtrl }))
                    {
                        if (xt1[0, "SODATA"] != DBNull.Value)
                        {
                            byte[] imageData = (byte[])xt1[0, "SODATA"];


                            using (MemoryStream stream = new MemoryStream(imageData))
                            {
                                try
                                {
                                    BitmapImage imgSource = new BitmapImage();
                                    imgSource.BeginInit();
                                    imgSource.StreamSource = stream;
                                    imgSource.EndInit();
                                    // The dimensions are read inside the using block, while the
                                    // stream is still open. A decode error only shows a message,
                                    // and the loop goes on with the next row.
                                    row.Height = imgSource.PixelHeight;
                                    row.Width = imgSource.PixelWidth;

                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                }
                            }
                            // Thumbnails are built only when ShowPreviews is on. DecodePixelHeight
                            // 50 makes each one 50 pixels high, with the width scaled to match.
                            if (model.ShowPreviews)
                            {
                                using (MemoryStream stream = new MemoryStream(imageData))
                                {
                                    try
                                    {
                                        row.Image = new BitmapImage();
                                        row.Image.BeginInit();
                                        row.Image.CacheOption = BitmapCacheOption.OnLoad;
                                        row.Image.StreamSource = stream;
                                        // Width and Height were set just above, so the flags
                                        // computed here reflect the decoded size.
                                        row.CheckOversized();
                                        row.Image.DecodePixelHeight = 50;
                                        row.Image.EndInit();
                                        row.NotifyPropertyChanged(nameof(row.Image));
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The worker starts first. The stop flag is then cleared so the timer keeps ticking until
        /// the worker sets it again.
        /// </summary>
        private void bbackup_Click(object sender, RoutedEventArgs e)
        {
            var th = new Thread(() => BackUpInBackGround());
            th.Start();
            dtimerStop = false;
            dtimer.Start();
        }

        /// <summary>
        /// Copies every stored picture of the company's items into RP_TMP_XTRITEMDATA, creating the
        /// table if it does not exist. Each run appends new rows, so running it twice holds two
        /// copies per item.
        /// </summary>
        private void BackUpInBackGround()
        {
            try
            {

                progressCurrent = 0;
                progressStatus = "έναρξη αντιγράφου ασφαλείας";

                string q1 = @"IF (NOT EXISTS (SELECT * 
                 FROM INFORMATION_SCHEMA.TABLES 
                 WHERE TABLE_NAME = 'RP_TMP_XTRITEMDATA'))
                    BEGIN
                        CREATE TABLE RP_TMP_XTRITEMDATA (ID INT NOT NULL IDENTITY(1,1), MTRL INT, SODATA IMAGE)
                    END";

                X.ExecuteSQL(q1, null);


                string q0 = @"SELECT M.MTRL,DATALENGTH(XD.SODATA) AS MEGETHOS                              
                                     FROM MTRL M
                                    JOIN XTRDOCDATA XD ON M.MTRL = XD.REFOBJID AND M.SODTYPE = XD.SOSOURCE AND LNUM = 0
                                    WHERE(XD.SODATA IS NOT NULL)
                                    AND M.COMPANY=:1 AND M.SODTYPE=51
                                    ";

                using (XTable xt = X.GetSQLDataSet(q0, new object[] { X.ConnectionInfo.CompanyId }))
                {
                    if (xt.Count > 0)
                    {
                        // Example: with 10 items, progressMax is 11. progressCurrent goes 0 to 9
                        // inside the loop and then jumps to 11 when the loop ends.
                        progressMax = xt.Count+1;
                        for (int i = 0; i < xt.Count; i++)
                        {
                            string q = @"INSERT INTO RP_TMP_XTRITEMDATA (MTRL, SODATA) SELECT REFOBJID, SODATA FROM XTRDOCDATA WHERE REFOBJID=:1 AND SOSOURCE=51 AND LNUM=0 AND SODATA IS NOT NULL";


                            X.ExecuteSQL(q, new object[] { xt[i, "MTRL"] });
                            progressCurrent = i;
                        }

                        progressCurrent = progressMax;
                        progressStatus = "Λήξη αντιγράφου ασφαλείας";
                    }
                    // The stop flag is set outside the count check, so the timer also stops when
                    // there are no items. In that case the status stays at the start message.
                    dtimerStop = true;

                }



            }
            catch (Exception ex)
            {
                progressStatus = "Σφάλμα:"+ex.Message;
                dtimerStop = true;
            }
        }

        /// <summary>
        /// Runs on the UI thread, unlike the shrink-all path. ShrinkImage repeats the oversize
        /// check itself.
        /// </summary>
        private void bSelected_Click(object sender, RoutedEventArgs e)
        {
            if (model.SelectedItem == null)
                return;
            model.SelectedItem.CheckOversized();
            model.SelectedItem.ShrinkImage();
        }

        /// <summary>
        /// Iterates the rows filled in by Show. ShrinkImage catches its own errors, so a failing
        /// row does not stop the loop. The outer catch handles anything else and still stops the
        /// timer.
        /// </summary>
        private void ShrinkInBackGround()
        {
            try
            {
                progressCurrent = 0;
                progressMax = model.Items.Count();
                progressStatus = "Έναρξη σμίκρινσης εικόνων";
                foreach (ItemRow row in model.Items)
                {
                    row.CheckOversized();
                    if (row.Isoversized)
                    {
                        row.ShrinkImage();
                    }
                    // Every row is counted, shrunk or not, so the final status shows the number of
                    // rows processed.
                    progressCurrent = progressCurrent + 1;
                }

                progressStatus = "Λήξη σμίκρυνσης εικόνων (" + progressCurrent.ToString() + ")";
                dtimerStop = true;
            }
            catch (Exception ex)
            {

                progressStatus = ex.Message;
                dtimerStop = true;
            }

        }

        private void bAll_Click(object sender, RoutedEventArgs e)
        {
            var th = new Thread(() => ShrinkInBackGround());
            th.Start();
            dtimerStop = false;
            dtimer.Start();
        }

        /// <summary>
        /// Assumes the sender is a ListViewItem whose content is an ItemRow. It runs the command
        /// "ITEM;" followed by the row's Mtrl.
        /// </summary>
        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ItemRow row = ((ListViewItem)sender).Content as ItemRow;
            Globals.X.ExecS1Command("ITEM;"+row.Mtrl.ToString(), null);
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count == 0)
                    return;
                // Only the first newly selected row is loaded. LoadBigImage queries and decodes on
                // the UI thread.
                ItemRow item = (ItemRow)e.AddedItems[0];
                if (item != null)
                {
                    item.LoadBigImage();
                 }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

        }


    }



}
