/*
 * A concrete gauge that adds a gauge type; Default is the only type defined, and the field starts
 * at that value.
 */
using System;

namespace Core
{
    public class GaugeControl:BaseGaugeControl
    {
        
        public enum GaugeType
        {          
           
            Default
           
        }

        private GaugeType type;
      
        
            public GaugeType Type { get { return type; } set { type = value; } }

       
    }

}
