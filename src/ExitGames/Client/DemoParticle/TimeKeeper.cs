using ExitGames.Client.Photon;
using System;
#if NETFX_CORE
using Windows.Storage;
using Windows.Storage.Streams;
#else
using System.Runtime.Serialization.Formatters.Binary;
#endif

namespace ExitGames.Client.DemoParticle
{
    public class TimeKeeper
    {
        private bool shouldExecute=false;
        private int lastExecutionTime=System.Environment.TickCount;
        
        public TimeKeeper(int interval)
        {
            IsEnabled=true;
            Interval=interval;
        }
        
        public int Interval
        {
            get;
            set;
        }
        
        public bool IsEnabled
        {
            get;
            set;
        }
        
        public bool ShouldExecute
        {
            get
            {
                return IsEnabled && (shouldExecute || (System.Environment.TickCount-lastExecutionTime>Interval));
            }
            set
            {
                shouldExecute=value;
            }
        }
        
        public void Reset()
        {
            shouldExecute=false;
            lastExecutionTime=System.Environment.TickCount;
        }
    }
}
