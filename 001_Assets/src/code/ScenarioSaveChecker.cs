namespace Parkitect.UI
{
	// Tells whether the scenario in the editor is complete enough to be played.
	public static class ScenarioSaveChecker
	{
		public struct Result
		{
			public bool canSave;
			public string error;
		}

		public static Result check()
		{
			Park park = GameController.Instance.park;
			string error = null;
			if (park.parkEntrances.Count == 0)
			{
				error = I18N.GetString("The park needs a park entrance.");
			}
			else if (park.spawns.Count == 0)
			{
				error = I18N.GetString("The park needs a spawn point for guests.");
			}

			return new Result { canSave = error == null, error = error };
		}
	}
}
