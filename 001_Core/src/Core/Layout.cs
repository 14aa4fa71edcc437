/*
 * Describes one screen layout by id: a filler band color, a remote background, and lists of
 * number, v-meter, base and gauge controls.
 */
using System.Collections.Generic;

namespace Core
{
    public class Layout
    {
        public string IdLayout { get; set; }

        public ColorRGB FillerBandColor { get; set; }

        public RemoteBackgroundControl MainRemoteBackgroundControl { get; set; }

        public List<NumberImageControl> NumberImageControls { get; set; }

        public List<VMeterControl> VMeterControls { get; set; }

        public List<BaseControl> BaseControls { get; set; }

        public List<GaugeControl> GaugeControls { get; set; }

        /// <summary>
        /// A layout built this way has only a background, and all four control lists stay null.
        /// </summary>
        public Layout(string IdLayout, RemoteBackgroundControl control)	{
			this.IdLayout = IdLayout;
            MainRemoteBackgroundControl = control;
		}

		public Layout(string IdLayout,List<NumberImageControl> numberControls, List<VMeterControl>vmeterControls,List<BaseControl> baseControls,List<GaugeControl>gaugeControls=null) {
			this.IdLayout = IdLayout;
			NumberImageControls = numberControls;
			VMeterControls = vmeterControls;
			BaseControls = baseControls;
			// An omitted or null gauge list becomes an empty list, while the other three lists
			// keep exactly what is passed, null included.
			GaugeControls = gaugeControls != null ? gaugeControls : new List<GaugeControl>();
		}

		/// <summary>
		/// Leaves every member at its default, with the lists and the background null.
		/// </summary>
		public Layout() { }

    }
}
