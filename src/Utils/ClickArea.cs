/*
 * An invisible UI Graphic that builds no geometry but stays a raycast target, so it can receive
 * pointer events over its rectangle.
 */
using UnityEngine.UI;

namespace Utils
{
    public class ClickArea : Graphic
    {
        protected ClickArea() {
            useLegacyMeshGeneration = false;
        }

        protected override void Awake ()
        {
            base.Awake ();
            raycastTarget = true;
        }

        protected override void OnPopulateMesh ( VertexHelper vh )
        {
            // Clearing the helper leaves an empty mesh, so nothing is drawn while raycasts still
            // hit the rect.
            vh.Clear ();
        }
    }
}
