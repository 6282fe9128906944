using UnityEngine;

namespace Game
{
    /// <summary>
    /// Class GameProgressiveId
    /// </summary>
    public class GameProgressiveId : MonoBehaviour
    {
		#region Fields
		/// <summary>
		/// Static and never reset, so ids keep rising for the whole application session across
		/// scenes and runs.
		/// </summary>
		private static int _nextId = 1;
		private int _id;
		#endregion

		#region Public Methods
		/// <summary>
		/// Gets this instance's unique integer ID.
		/// </summary>
		public int Id => _id;
		#endregion

        #region MonoBehaviour Methods
		/// <summary>
		/// Method Start
		/// </summary>
		void Start()
		{
            // Assigned in Start, so Id reads 0 until this component's first Start has run.
            _id = _nextId++;
		}
		#endregion
    }
}
