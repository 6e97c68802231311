/*
 * Base for records held in a doubly connected edge list: each keeps a reference to its owning
 * list, and an element counts as valid only while that reference is non-null.
 */
using UnityEngine;

namespace Utils.DCEL
{    
	public abstract class DCELElement
    {
        public delegate bool FilterCondition(DCELElement element);
        [SerializeField]
        protected DoublyConnectedEdgeList dcel;
        /// <summary>
        /// Use this to relate the dcel record with a game object.
        /// </summary>
        public object userData = null;
        
        public DCELElement(DoublyConnectedEdgeList dcel)
        {
            this.dcel = dcel;
        }

        /// <summary>
        /// Detaches the element, after which GetDCEL returns null.
        /// </summary>
        public void Invalidate()
        {
            dcel = null;
        }

        public bool IsValid()
        {
            return dcel != null;
        }

        public DoublyConnectedEdgeList GetDCEL()
        {
            return dcel;
        }
    }
}
