using UnityEngine;
using UnityEditor;

namespace NodeCollection
{
    /// <summary>
    /// Editor side of NodeCollectionManager: reports the editor's animation mode and selection, so
    /// that only the selected collection updates while the clip is scrubbed. The editor loads it
    /// before any scene plays, and it makes itself the type that instance creates.
    /// </summary>
    [InitializeOnLoad]
    public class NodeCollectionEditorManager : NodeCollectionManager
    {
        static NodeCollectionEditorManager()
        {
            type = typeof(NodeCollectionEditorManager);
        }

        public override bool InAnimationMode()
        {
            return AnimationMode.InAnimationMode();
        }

        public override UnityEngine.Object SelectObject()
        {
            return Selection.activeGameObject;
        }

        public override bool IsEditor()
        {
            return true;
        }
    }
}
