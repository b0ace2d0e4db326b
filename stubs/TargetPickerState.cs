// Stand-in for the host program's element explorer: the state that its target picker fills with
// the nodes that the user picked.
using System.Collections;

namespace Bentley.DesignExplorer.ElementExplorer
{
    public class TargetPickerState
    {
        public ArrayList selectedNodesOut;
    }
}
