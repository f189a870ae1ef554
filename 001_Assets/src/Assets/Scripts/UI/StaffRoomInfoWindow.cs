/*
 * Titles the window with the staff room's customized name once, during window setup.
 */
namespace Parkitect.UI {
	public class StaffRoomInfoWindow : ObjectInfoWindow<StaffRoom> {
		protected override void onSetupWindow() {
			base.onSetupWindow();

			this.updateWindowTitle();
		}

		private void updateWindowTitle() {
			this.windowFrame.setTitle(this.getObject().getCustomizedName());
		}
	}
}
