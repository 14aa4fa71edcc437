/*
 * Layout types for a level meter: a VMeterLayout holds a collection of numbered VMeterLayoutLevel
 * views, and each level is shown or hidden through its IsActive flag, which sets opacity to 1 or
 * 0.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace RendaVel.Controls
{
    public class LevelLayout : StackLayout
    {
        public LevelLayout ()
        {
        }

        public LevelLayout (int num)
        {
            NumberLevel = num;
        }

        public int NumberLevel { get; set; }
    }

    public class VMeterLayoutLevels : Collection<VMeterLayoutLevel>
    {
        public VMeterLayoutLevels()
        {
        }

        /// <summary>
        /// Builds new levels rather than reusing the given ones; only NumberLevel is copied, and
        /// every new level starts inactive.
        /// </summary>
        public VMeterLayoutLevels (List<VMeterLayoutLevel> levels)
        {
            foreach (var level in levels)
            {
                VMeterLayoutLevel myLevel = new VMeterLayoutLevel(level.NumberLevel);
                Add (myLevel);
            }
        }
    }

    public class VMeterLayout : RelativeLayout
    {
        public VMeterLayout ()
        {
        }

        public VMeterLayoutLevels Levels { get; set; }
    }

    public class VMeterLayoutLevel : RelativeLayout
    {
        private bool isActive;

        public VMeterLayoutLevel ()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            // Goes through the setter, so a new level also starts fully transparent.
            IsActive = false;
        }

        public VMeterLayoutLevel (int num) : this()
        {
            NumberLevel = num;
        }

        public int NumberLevel { get; set; }
        public bool IsActive {
            get
            {
                return isActive;
            }

            set
            {
                isActive = value;

                // Only opacity changes, so an inactive level stays in the layout and keeps its
                // space.
                if (isActive) {
                    Opacity = 1;
                } else {
                    Opacity = 0;
                }
            }
        }
    }
}
