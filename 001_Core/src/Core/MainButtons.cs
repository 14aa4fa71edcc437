/*
 * Holds the main buttons in one of two shapes: either five fixed slots named LL, L, C, R and RR,
 * or a free list with a container position.
 */
using System.Collections.Generic;

namespace Core
{
    public class MainButtons
    {
        public MainButton LL { get; set; }

        public MainButton L { get; set; }

        public MainButton C { get; set; }

        public MainButton R { get; set; }

        public MainButton RR { get; set; }

		public IList<MainButton> Buttons { get; set; }

		public Position PositionContainer { get; set; }
   
		public enum Position { Bottom, Left, Right }

        /// <summary>
        /// Fills only the five slots; Buttons stays null and PositionContainer stays Bottom.
        /// </summary>
        public MainButtons(MainButton ll, MainButton l, MainButton c, MainButton r, MainButton rr) {
            LL = ll;
            L = l;
            C = c;
            R = r;
            RR = rr;
        }

		/// <summary>
		/// Fills only the list and the position; the five slots stay null.
		/// </summary>
		public MainButtons(IList<MainButton> buttons,Position positionContainer=Position.Bottom) {
			PositionContainer = positionContainer;
			Buttons = buttons;
		}

		public MainButtons() { }
      
    }
}
