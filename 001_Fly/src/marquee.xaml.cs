/*
 * Shows remarks one at a time in a canvas, sliding each text up into view and then out again on a
 * fixed cycle. A DispatcherTimer started in the constructor takes the next entry of the static
 * AllText list every 5.4 seconds and restarts the animation. The storyboard also lasts 5.4
 * seconds, so each text gets one full cycle. The first control to load in the process fills
 * AllText from the Remarks table and starts the reminders. Later instances share that list and
 * skip the load.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// Interaction logic for Marquee.xaml
    /// </summary>
    public partial class Marquee : UserControl
    {
        /// <summary>
        /// Static, so every Marquee instance cycles through the same texts.
        /// </summary>
        public static List<string> AllText = new List<string>();
        /// <summary>
        /// Position of the next text to show. It wraps to 0 once past the end, which also covers a
        /// list that has shrunk.
        /// </summary>
        int Index = 0;
        public Marquee()
        {
            InitializeComponent();
            CanvasMain.Height = this.Height;
            CanvasMain.Width = this.Width;
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(5.4);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }

        /// <summary>
        /// Does nothing while AllText is empty. With three texts, Index goes 0, 1, 2 and then wraps
        /// back to 0 on the fourth tick.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {

            if (AllText.Count > 0)
            {

                if (Index > AllText.Count - 1)
                {
                    Index = 0;

                }

                this.Text = AllText[Index];

                this.BottomToTopMarquee();
                Index++;
            }
        }

        public string Text
        {
            set
            {


                TextBlockMain.Text = value;
            }

        }



        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // notesLoaded is static, so the load and the reminder start happen once per process,
            // however many controls load.
            if (!notesLoaded)
            {
                notesLoaded = true;
                LoadRemarks();
                ReminderWindow.StartReminders();
            }

            this.BottomToTopMarquee();
        }

        static bool notesLoaded = false;

        /// <summary>
        /// Fills AllText with the notes kept in the Remarks table (the Remarks window adds and deletes them)
        /// </summary>
        private void LoadRemarks()
        {
            IdeaBulkSql bulk = new IdeaBulkSql(false, true);
            if (bulk.OpenConnection(true))
            {
                bulk.Get("Select ID, Remark From Remarks");
                bulk.Results += (s1, e1) =>
                {
                    // Failed results are ignored. Rows are added on the UI thread through the
                    // dispatcher, skipping empty and duplicate remarks.
                    if (!e1.Result.IsSuccessful) return;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (System.Data.DataRow row in e1.Result.Gets[0].Table.Rows)
                        {
                            string remark = row["Remark"].ToString();
                            if (remark.Length > 0 && !AllText.Contains(remark))
                            {
                                AllText.Add(remark);
                            }
                        }
                    }));
                };
                bulk.Execute();
            }
        }




        /// <summary>
        /// Start bottom to top marquee with animation
        /// </summary>
        private void BottomToTopMarquee()
        {
            // Create animation for text
            DoubleAnimation DownToTopTextBlockMainanimation = new DoubleAnimation();
            // Canvas.Bottom starts at minus the text height, just below the canvas, and rises to 0
            // in 200 ms.
            DownToTopTextBlockMainanimation.From = -TextBlockMain.ActualHeight;
            DownToTopTextBlockMainanimation.To = 0;
            DownToTopTextBlockMainanimation.Duration = TimeSpan.FromMilliseconds(200);

            DoubleAnimation TopToDownTextBlockMainanimation = new DoubleAnimation();
            TopToDownTextBlockMainanimation.From = 0;
            TopToDownTextBlockMainanimation.To = CanvasMain.ActualHeight;
            TopToDownTextBlockMainanimation.Duration = TimeSpan.FromMilliseconds(200);
            // At 5 seconds the text moves from Bottom 0 up by the canvas height and leaves through
            // the top, finishing at 5.2 seconds, inside the 5.4 second storyboard that matches the
            // timer interval.
            TopToDownTextBlockMainanimation.BeginTime = TimeSpan.FromSeconds(5);
            // Create a storyboard to apply the animation.
            Storyboard storyboard = new Storyboard();
            storyboard.Duration = TimeSpan.FromSeconds(5.4);
            storyboard.AutoReverse = false;



            Storyboard.SetTarget(DownToTopTextBlockMainanimation, this.TextBlockMain);
            Storyboard.SetTargetProperty(DownToTopTextBlockMainanimation, new PropertyPath(Canvas.BottomProperty));
            storyboard.Children.Add(DownToTopTextBlockMainanimation);

            Storyboard.SetTarget(TopToDownTextBlockMainanimation, this.TextBlockMain);
            Storyboard.SetTargetProperty(TopToDownTextBlockMainanimation, new PropertyPath(Canvas.BottomProperty));
            storyboard.Children.Add(TopToDownTextBlockMainanimation);

            //Start the storyboard
            this.TextBlockMain.BeginStoryboard(storyboard);

        }
    }
}
