/*
 * Rebuilds the job list from the job agency on every enable, then appends a row for each job
 * announced by onNewJob while the tab is enabled.
 */
using UnityEngine;

namespace Parkitect.UI {
	public class JobsTab : MonoBehaviour {
		[SerializeField]
		private Transform jobsContentPanel;

		private void OnEnable() {
			//clear all children
			foreach (Transform child in jobsContentPanel) {
				Destroy(child.gameObject);
			}
			//add new entries.
			foreach (Job job in GameController.Instance.park.jobAgency.getJobList()) {
				this.addJobEntry(job);
			}

			//listen for new entries.
			GameController.Instance.park.jobAgency.onNewJob += addJobEntry;
		}

		private void OnDisable() {
            if (GameController.Instance.isQuittingGame) return;

			//stop listening for new entries.
			GameController.Instance.park.jobAgency.onNewJob -= addJobEntry;
		}

		private void addJobEntry(Job job) {
			// Jobs not exposed in the UI get no row, whether they are listed initially or
			// announced later.
			if (!job.exposeInUI()) return;

			JobEntry entry = Instantiate<JobEntry>(ScriptableSingleton<UIAssetManager>.Instance.jobEntryGO);
            entry.setJob(job);
            entry.transform.SetParent(jobsContentPanel, false);
		}
	}
}
