/*
 * Ties a menu button to a tool object. Selecting creates the tool once and deselecting destroys
 * it. When the tool closes itself, the button drops its reference and unselects.
 */
using UnityEngine;

namespace Parkitect.UI {
public class UIMenuToolButton : UIMenuButton {
	public MenuTool toolGO;

	private MenuTool toolInstance = null;

	protected override void onSelected() {
		if (this.toolInstance == null) {
			this.toolInstance = Instantiate(toolGO);
			this.toolInstance.button = this;
			this.toolInstance.OnToolClosed += this.onToolClosed;
		}
	}

	private void onToolClosed() {
		this.toolInstance.OnToolClosed -= this.onToolClosed;
		// The reference is cleared before setSelected, so any resulting onDeselected finds no tool
		// to destroy.
		this.toolInstance = null;
		this.setSelected(false);
	}

	protected override void onDeselected() {
		if (this.toolInstance != null) {
			this.toolInstance.OnToolClosed -= this.onToolClosed;
			Destroy(this.toolInstance.gameObject);
			this.toolInstance = null;
		}
	}
}
}
