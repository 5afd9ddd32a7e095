/*
 * Runs Workflow1 once, synchronously, with album id 5 bound to its aAlbumId input; its outputs are
 * discarded.
 */
using System.Collections.Generic;
using System.Activities;

namespace Lesson9
{
    class Program
    {
        static void Main(string[] args)
        {
            IDictionary<string, object> wfArguments = new Dictionary<string, object>();
            wfArguments.Add("aAlbumId", 5);
            WorkflowInvoker.Invoke(new Workflow1(), wfArguments);
        }
    }
}
