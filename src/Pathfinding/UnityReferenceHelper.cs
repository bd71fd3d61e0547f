using UnityEngine;
using Pathfinding;
using Pathfinding.Util;

namespace Pathfinding {
	/** Stores a Unity object reference */
	[ExecuteInEditMode]
	public class UnityReferenceHelper : MonoBehaviour {
		/** Used for generating a new GUID only if necessary  */
		[HideInInspector][SerializeField]
		private string guid;

		public string GetGUID() {
			return guid;
		}

		public void Awake () {
			// Generate a new Guid if this component was just connected to a different game object (most likely copy/pasted or duplicated)
			Reset ();
		}

		/// <summary>
		/// Unity calls this when the component is added or reset, and Awake calls it too. A null or
		/// empty guid gets a new one; a guid shared with another loaded helper is replaced on this
		/// object only.
		/// </summary>
		public void Reset () {
			if ( guid == null || guid == string.Empty) {
				// Generate a new Guid for this game object
				guid = Pathfinding.Util.Guid.NewGuid().ToString();
				Debug.Log("Created new GUID - " + guid);
			} else {
				// Search for duplicate
				UnityReferenceHelper[] scripts = FindObjectsOfType(typeof(UnityReferenceHelper)) as UnityReferenceHelper[];
				foreach (UnityReferenceHelper s in scripts) {
					if (s != this && guid == s.guid)
					{
						// Generate a new Guid if this component was just connected to a different game object (most likely copy/pasted or duplicated)
						guid = Pathfinding.Util.Guid.NewGuid().ToString();
						Debug.Log("Created new GUID - " + guid);
						return;
					}
				}
			}
		}
	}
}
