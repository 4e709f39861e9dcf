/*
 * Lets the user pick or take a photo, finds faces in it and covers each face with an overlay
 * image. The constructor loads the cascade into _detector once, and every chosen photo reuses it.
 * The chooser's Completed handler decodes the photo, shrinks it by _downsampleFactor, detects
 * faces on the smaller bitmap, stretches the overlay over each face and shows the result in
 * facesPic.
 */
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using System;
using Microsoft.Phone.Tasks;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using FaceDetector;
using System.Collections.Generic;
using System.Windows.Resources;

namespace FaceDetectionTest
{
    public partial class MainPage : PhoneApplicationPage
    {
        private const string MODEL_FILE = "models/haarcascade_frontalface_alt.xml";
        private FaceDetector.Detector _detector;
       
        PhotoCamera camera = new PhotoCamera();

        //Scale factor to downsample the image.
        int _downsampleFactor = 2;
        // Constructor
        public MainPage()
        {
            InitializeComponent();
            _detector = new Detector(System.Xml.Linq.XDocument.Load(MODEL_FILE));
        }

        private void CaptureImageButton_Click(object sender, RoutedEventArgs e)
        {
            //Select a picture from the gallery
            PhotoChooserTask phototask = new PhotoChooserTask();
            // The handler is attached before Show so that it receives the result, and ShowCamera
            // lets the user take a new photo instead of picking one.
            phototask.Completed += photoChooserTask_Completed;
            phototask.ShowCamera = true;
            phototask.Show();
        }

        private void photoChooserTask_Completed(object sender, PhotoResult e)
        {
            // A cancelled or failed choice leaves the picture already shown unchanged.
            if (e.TaskResult == TaskResult.OK)
            {
                //Initialize bitmapimage with selected picture from photo chooser
                BitmapImage bitmorig = new BitmapImage();
                using (e.ChosenPhoto) bitmorig.SetSource(e.ChosenPhoto);

                //Initializes a WriteableBitmap with originally selected picture
                WriteableBitmap writeableBitmap = new WriteableBitmap(bitmorig);

                // Create an empty array of bytes for a downsample picture -- use the width and height of the original picture
                byte[] downsample = new byte[(writeableBitmap.PixelWidth / _downsampleFactor) * writeableBitmap.PixelHeight / _downsampleFactor];

                // The buffer holds one byte per downsampled pixel. For example, an 800x600 photo
                // with factor 2 gives (800/2)*600/2 = 120000 bytes, which is a 400x300 image.
                Utils.DownSample(writeableBitmap.ToByteArray(), writeableBitmap.PixelWidth, writeableBitmap.PixelHeight, ref downsample, _downsampleFactor);

                // Set the pixels of the writeablebitmap with the downsample array
                writeableBitmap = writeableBitmap.FromByteArray(downsample);

                //Detect Faces
               
                List<Rectangle> faces;

                // The face rectangles are in the coordinates of the downsampled bitmap, and that
                // same bitmap is drawn on below.
                faces = _detector.getFaces(writeableBitmap, 2.0f, 1.25F, 0.1F, 1, false, true);

               
                //Blit
                StreamResourceInfo trol = Application.GetResourceStream(new Uri("Images/Troll.png", UriKind.Relative));
                BitmapImage trollImage = new BitmapImage();
                using (trol.Stream) trollImage.SetSource(trol.Stream);
                WriteableBitmap trollBitmap = new WriteableBitmap(trollImage);

                foreach (FaceDetector.Rectangle rect in faces)
                {
                   
                    Rect faceRect = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
                    Rect trollRect = new Rect(0, 0, trollBitmap.PixelWidth, trollBitmap.PixelHeight);
                   
                    // Blit stretches the whole overlay into each face rectangle, so the overlay's
                    // size follows the face.
                    writeableBitmap.Blit(faceRect, trollBitmap, trollRect);
                }

                // Invalidate makes the pixel changes visible before the bitmap is shown.
                writeableBitmap.Invalidate();
                facesPic.Source = writeableBitmap;
            }
        }
    }
}
