using System;

namespace Fabric
{

	[Serializable]
	public class FabricEvent
	{
		//------------
		// Properties
		//------------

		public string name = "_UnSet_";


		/// <summary>
	    /// Whether the event is not configured.
	    /// </summary>
	    /// <returns><c>true</c> if this instance is unset; otherwise, <c>false</c>.</returns>
		public bool isUnset()
		{
			// An event counts as unset only while its name is still the default sentinel.
			return name.Equals("_UnSet_");
		}
	}
}
[Serializable] public class FabricEvent : Fabric.FabricEvent { } // the same event for the files that name it without using Fabric
