/*
 * Shows one job as a row: its description, its state text, and an icon and button that are active
 * only while someone is assigned. setJob subscribes to the job's state and removal events, removal
 * destroys the row, and OnDestroy drops both subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class JobEntry : MonoBehaviour {
		[SerializeField]
		private Text jobDescriptionText;
		[SerializeField]
		private Image jobStateIcon;
		[SerializeField]
		private Text jobStateText;
		[SerializeField]
		private Button jobEntryButton;

		private Job job;

	    public void setJob(Job job) {
			this.job = job;
			job.OnStateChanged += updateEntry;
			job.OnRemoved += onJobRemoved;

			this.updateEntry();
	    }

        private void OnEnable() {
            if (this.job != null) {
	            //update description and state
	            this.updateEntry();

	            job.OnStateChanged += updateEntry;
            }
        }

        private void OnDisable() {
            job.OnStateChanged -= updateEntry;
        }

        private void onJobRemoved(bool finished) {
			Destroy(this.gameObject);
		}

		private void OnDestroy() {
			if (this.job != null) {
				job.OnStateChanged -= updateEntry;
				job.OnRemoved -= onJobRemoved;
			}
		}

		private void updateEntry() {
			jobDescriptionText.text = job.getDescription();

			// Stopping first keeps at most one refresh loop running across repeated state changes.
			StopAllCoroutines();
			// For waiting or unassigned jobs, the coroutine redraws the state text every 60
			// seconds; otherwise the text is set once here.
			if (job.state == Job.State.WAITING || job.assignedTo == null) {
				StartCoroutine(updateCreatedAtTime());
			}
			else {
				jobStateText.text = job.getStateDescription();
			}

			jobStateIcon.gameObject.SetActive(job.assignedTo != null);
			jobEntryButton.interactable = job.assignedTo != null;
		}

		private System.Collections.IEnumerator updateCreatedAtTime() {
			while(true) {
				jobStateText.text = job.getStateDescription();
				yield return new WaitForSeconds(60f);
			}
		}

		public void onClickJobState() {
			// Matches the button being non-interactable while the job is unassigned.
			if (job.assignedTo != null) {
				GameController.Instance.cameraController.lockOnto(job.assignedTo.gameObject);
			}
		}
	}
}
