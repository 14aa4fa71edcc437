/*
 * Shows a full-screen remote image and swaps in new ones using two stacked ImageBackControl
 * layers. UpdateImage loads new bytes into the hidden layer and marks it active. A background task
 * then waits 250 ms before deactivating the other layer on the main thread. The busy flag allows
 * one swap at a time. Images arriving during a swap are kept in lastImage and replayed by one
 * polling task.
 */
using Core;
using RendaVel.Helper;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RendaVel.Controls
{
    public class UIRemoteBackgroundControl : UIBaseControl
    {


        private ImageBackControl image;
        private ImageBackControl image2;

        /// <summary>
        /// Whichever task is non-null records the last swap: a set switchImageTask means image2 is
        /// current, so the next image goes into image. Each task clears the other when it finishes.
        /// </summary>
        private Task switchImageTask;
        private Task switchImage2Task;

        private static object _lock = new Object();

        /// <summary>
        /// Set when a swap starts and cleared by the swap's main-thread callback. While it is true,
        /// UpdateImage only records the newest bytes.
        /// </summary>
        private bool busy;

        /// <summary>
        /// Newest bytes received. They are compared by reference with imageBytes and image2Bytes to
        /// decide whether a replay is still needed.
        /// </summary>
        private byte[] lastImage;

        private byte[] imageBytes;
        private byte[] image2Bytes;

        private Task updateLastImage;


        /// <summary>
        /// Starts with the model's image on the active first layer and an empty, inactive second
        /// layer, with no client and the base tap handler unhooked.
        /// </summary>
        public UIRemoteBackgroundControl(RemoteBackgroundControl remoteControl) : base(null, remoteControl)
        {
            this.layoutControl.Tapped -= LayoutControl_Tapped;


            ImageSource source = ImageSource.FromStream(() => new MemoryStream(remoteControl.Image));

            this.image = new ImageBackControl
            {
                Source = source,
                Aspect = Aspect.AspectFit,
                IsActive = true
            };

            this.image2 = new ImageBackControl
            {
                Aspect = Aspect.AspectFit,
                IsActive = false
            };


            var height = App.ScreenHeight;
            var width = App.ScreenWidth;


            this.image.HeightRequest = height;
            this.image.WidthRequest = width;

            this.image2.HeightRequest = height;
            this.image2.WidthRequest = width;

            // Both screen-sized layers are pinned at the origin, so they overlap exactly.
            this.layoutControl.Children.Add(this.image,
                Constraint.RelativeToParent(parent =>
                {
                    return 0;
                }),
                Constraint.RelativeToParent(parent =>
                {
                    return 0;
                }));
            this.layoutControl.Children.Add(this.image2,
                Constraint.RelativeToParent(parent =>
                {
                    return 0;
                }),
                Constraint.RelativeToParent(parent =>
                {
                    return 0;
                }));


            this.Content = this.layoutControl;



        }


        public void UpdateImage(ControlProperties props)
        {
            byte[] newImage = null;
            // Updates addressed to another layout or control are ignored.
            if (this.layoutControl.IdLayout == props.IdLayout && this.layoutControl.IdControl == props.IdControl)
            {
                newImage = props.Image;
            }
            else
            {
                return;
            }
            this.lastImage = newImage;


            if (!this.busy)
            {

                this.busy = true;

                // Shows the image in image2. The task waits for any swap back into image to
                // finish, pauses 250 ms, then hides image.
                if (this.switchImageTask == null)
                {
                    this.image2Bytes = newImage;


                    ImageSource source2 = ImageSource.FromStream(() => new MemoryStream(newImage));
                    this.image2.Source = source2;
                    this.image2.IsActive = true;

                    this.switchImageTask = Task.Factory.StartNew(() =>
                    {
                        if (this.switchImage2Task != null)
                        {
                            this.switchImage2Task.Wait();
                        }
                        Task.Delay(250).Wait();

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.image.IsActive = false;
                            this.switchImage2Task = null;
                            this.busy = false;

                        });
                        Task.Delay(10).Wait();



                    }, TaskCreationOptions.LongRunning);
                }
                else
                {
                    // Mirror branch: load into image and, after switchImageTask and the pause,
                    // hide image2.
                    if (this.switchImage2Task == null)
                    {
                        this.imageBytes = newImage;

                        ImageSource source = ImageSource.FromStream(() => new MemoryStream(newImage));
                        this.image.Source = source;
                        this.image.IsActive = true;

                        this.switchImage2Task = Task.Factory.StartNew(() =>
                        {
                            this.switchImageTask.Wait();
                            Task.Delay(250).Wait();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.image2.IsActive = false;
                                this.switchImageTask = null;
                                this.busy = false;

                            });
                            Task.Delay(10).Wait();
                        }, TaskCreationOptions.LongRunning);
                    }
                }




            }
            else
            {
                // Only one replay task exists at a time. It polls every 100 ms until the swap
                // ends, then re-runs UpdateImage with lastImage unless that array is already in a
                // layer. For example, of three updates that arrive during one swap, only the last
                // is shown.
                if (this.updateLastImage == null)
                {
                    this.updateLastImage = Task.Factory.StartNew(() =>
                    {
                        while (this.busy)
                        {
                            Task.Delay(100).Wait();
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {

                            if (this.lastImage != this.imageBytes && this.lastImage != this.image2Bytes)
                            {
                                props.Image = this.lastImage;
                                this.UpdateImage(props);
                            }

                            this.updateLastImage = null;

                        });

                    }, TaskCreationOptions.LongRunning);
                }

            }

        }

    }
}
