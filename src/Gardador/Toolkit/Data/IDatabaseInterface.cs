/*
 * Contract whose setup runs as an enumerator driven by a frame-skip setting, plus separate
 * re-indexing.
 */
using System.Collections;
using Gardador.Toolkit.Utils;

namespace Gardador.Toolkit.Data
{
    public interface IDatabaseInterface
    {
        IEnumerator InitializeRuntime(CoroutineFrameSkip frameskip);

        void UpdateDataIndexing(); 
    }
}
