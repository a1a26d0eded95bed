/*
 * Holds one item's stored picture for binding to the list. It keeps the pixel size and the
 * bitmaps, and raises change notifications through SetProperty. CheckOversized turns Width, Height
 * and MaxPixels into the Isoversized and Isportrait flags. LoadBigImage and ShrinkImage both call
 * it first, so Width and Height must already be filled in. LoadBigImage reads the item's bytes
 * from XTRDOCDATA and builds a full bitmap and a preview bitmap. ShrinkImage decodes the same
 * bytes at a reduced size, encodes them as JPEG and writes the result back to the same row.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using System.IO;

namespace RpImageShrink
{
    public class ItemRow : BaseClassNotify
    {
        private int mtrl;
        private string code;
        private string name;
        private int datalength;
        private int width;
        private int height;
        private bool isportrait;
        private bool isoversized;
        private bool errorShrink;
        private string errorMessage;
        /// <summary>
        /// Pixel limit for the longer side. It is copied from the model's MaxPixels when the row is
        /// created, so a later change on the model does not reach rows that already exist.
        /// </summary>
        private int maxPixels;

        private BitmapImage image;
        private BitmapImage bigimage;
        private BitmapImage shrinkedImage;

        public int Mtrl { get => mtrl; set => SetProperty(ref mtrl, value, "Mtrl"); }
        public string Code { get => code; set => SetProperty(ref code, value, "Code"); }
        public string Name { get => name; set => SetProperty(ref name, value, "Name"); }
        public int Datalength { get => datalength; set => SetProperty(ref datalength, value, "Datalength"); }
        public int Width { get => width; set => SetProperty(ref width, value, "Width"); }
        public int Height { get => height; set => SetProperty(ref height, value, "Height"); }
        public bool Isportrait { get => isportrait; set => SetProperty(ref isportrait, value, "Isportrait"); }
        public bool Isoversized { get => isoversized; set => SetProperty(ref isoversized, value, "Isoversized"); }
        public bool ErrorShrink { get => errorShrink; set => SetProperty(ref errorShrink, value, "ErrorShrink"); }
        public string ErrorMessage { get => errorMessage; set => SetProperty(ref errorMessage, value, "ErrorMessage"); }
        public int MaxPixels { get => maxPixels; set => SetProperty(ref maxPixels, value, "MaxPixels"); }
        public BitmapImage Image { get => image; set => SetProperty(ref image, value, "Image"); }
        public BitmapImage BigImage { get => bigimage; set => SetProperty(ref bigimage, value, "BigImage"); }
        public BitmapImage ShrinkedImage { get => shrinkedImage; set => SetProperty(ref shrinkedImage, value, "ShrinkedImage"); }

        public ItemRow(int maxpixels)
        {
            MaxPixels = maxpixels;
        }

        /// <summary>
        /// A row is oversized only when one side is strictly greater than the limit, so 1200x800
        /// with MaxPixels 1200 is not oversized. A square image counts as landscape, because Width
        /// &lt; Height is false.
        /// </summary>
        internal void CheckOversized()
        {
            Isoversized = (Width > this.MaxPixels || Height > this.MaxPixels);
            Isportrait = Width <Height;
        }

        /// <summary>
        /// Builds two bitmaps from the item's stored bytes: BigImage at full size, and
        /// ShrinkedImage as a preview of the shrunk result. Nothing is written back to the database
        /// here.
        /// </summary>
        public void LoadBigImage()
        {
            CheckOversized();
            using (Softone.XTable xt = Globals.X.GetSQLDataSet("SELECT SODATA FROM XTRDOCDATA WHERE LNUM=0 AND SOSOURCE=51 AND REFOBJID=:1",   new object[]{this.Mtrl }  ))
            {
                if (xt[0, "SODATA"] != DBNull.Value)
                {
                    byte[] imageData = (byte[])xt[0, "SODATA"];

                    using (MemoryStream stream = new MemoryStream(imageData))
                    {
                        BitmapImage imgSource = new BitmapImage();
                        imgSource.BeginInit();
                        // OnLoad reads the whole stream during EndInit, which lets the
                        // MemoryStream be disposed right after without losing the image.
                        imgSource.CacheOption = BitmapCacheOption.OnLoad;
                        imgSource.StreamSource = stream;
                        imgSource.EndInit();
                        this.BigImage = imgSource;
                        NotifyPropertyChanged("BigImage");
                    }

                    // A fresh stream is needed because the first bitmap has already read the
                    // previous one to its end.
                    using (MemoryStream stream = new MemoryStream(imageData))
                    {
                        BitmapImage imgSource = new BitmapImage();
                        imgSource.BeginInit();
                        imgSource.CacheOption = BitmapCacheOption.OnLoad;
                        imgSource.StreamSource = stream;
                        // Only one decode dimension is set, so WPF scales the other side in
                        // proportion and the longer side becomes MaxPixels.
                        if (this.Isportrait)
                        {
                            imgSource.DecodePixelHeight = MaxPixels;
                        }
                        else
                        {
                            imgSource.DecodePixelWidth = MaxPixels;
                        }
                        imgSource.EndInit();
                        this.ShrinkedImage = imgSource;
                        NotifyPropertyChanged("ShrinkedImage");
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless the row is oversized. Otherwise it scales the longer side to
        /// MaxPixels. For example, 3000x2000 with a limit of 1200 is landscape, so width = 1200 and
        /// height = (int)(2000 * (1200f / 3000)) = 800. A portrait 1500x4000 gives height 1200 and
        /// width (int)(1500 * 0.3f) = 450.
        /// </summary>
        public void ShrinkImage()
        {
            CheckOversized();
            if (!Isoversized)
                return;

            try
            {
                int height;
                int width;

                if (Isportrait)
                {
                    height = this.maxPixels;
                    width = (int)(this.Width * ((float)MaxPixels / this.Height));
                }
                else
                {
                    width = this.maxPixels;
                    height = (int)(this.Height * ((float)MaxPixels / this.Width));
                }


                using (Softone.XTable xt = Globals.X.GetSQLDataSet("SELECT SODATA FROM XTRDOCDATA WHERE LNUM=0 AND SOSOURCE=51 AND REFOBJID=:1", new object[] { this.Mtrl }))
                {
                    if (xt[0, "SODATA"] != DBNull.Value)
                    {
                        byte[] orgImageB = (byte[])xt[0, "SODATA"];


                        using (MemoryStream stream = new MemoryStream(orgImageB))
                        {

                            BitmapImage imgSource = new BitmapImage();
                            imgSource.BeginInit();
                            imgSource.CacheOption = BitmapCacheOption.OnLoad;
                            imgSource.StreamSource = stream;
                            // Both decode dimensions are set here, so the bitmap comes out at
                            // exactly the computed size instead of being scaled from one side.
                            imgSource.DecodePixelHeight = height;
                            imgSource.DecodePixelWidth = width;
                            imgSource.EndInit();
                            // Freezing makes the bitmap read-only, so it can be used from the
                            // background thread that ShrinkInBackGround runs on.
                            imgSource.Freeze();
                            this.ShrinkedImage = imgSource;

                        }

                        // The frozen bitmap is re-encoded as JPEG with the encoder's default
                        // settings, whatever format the original bytes were in.
                        JpegBitmapEncoder crunchedEncoder = new JpegBitmapEncoder();
                        crunchedEncoder.Frames.Add(BitmapFrame.Create(this.ShrinkedImage));

                        byte[] crunchedFile;
                        using (MemoryStream mstream = new MemoryStream())
                        {
                            crunchedEncoder.Save(mstream);
                            crunchedFile = mstream.ToArray();
                        }


                        // Overwrites the stored bytes under the same REFOBJID, LNUM and SOSOURCE
                        // key that was read above, so the original picture is replaced.
                        Globals.X.ExecuteSQL("UPDATE XTRDOCDATA SET SODATA=:1 WHERE REFOBJID=:2 AND LNUM=0 AND SOSOURCE=51", new object[] { crunchedFile, this.Mtrl });

                    }
                }

                NotifyPropertyChanged("ShrinkedImage");

            }
            catch (Exception e)
            {
                // Any failure in decoding, encoding or the update ends the method here. The
                // exception message is kept in errorMessage.
                this.errorMessage = e.Message;
            }
        }
    }
}
