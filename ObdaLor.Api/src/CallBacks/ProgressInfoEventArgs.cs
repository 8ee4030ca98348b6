/*
 * Plain holder of a terminal name and a progress percentage; Percent is stored as given, with no
 * range check.
 */
namespace ObdaLor.Api.CallBacks
{
    public class ProgressInfoEventArgs
    {
        public ProgressInfoEventArgs()
        {
            
        }
        
        public ProgressInfoEventArgs(string terminalName, int percent)
        {
            Percent = percent;
            TerminalName = terminalName;
        }

        public string TerminalName { get; set; }

        public int   Percent { get; set;}
    }
}
