/*
 * Defers list rebuilds caused by theme filter changes to LateUpdate, so several filter events in
 * one frame lead to one clear and refill; collapsed categories come from the deco settings list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI {
	public abstract class ThemedBuilderTab : BuilderTab {
		[SerializeField] protected ThemeFiltersBar themeFiltersBar;

		private bool requiresRebuild;
		
		protected override void Awake() {
			base.Awake();
			themeFiltersBar.OnFiltersChanged += rebuild;
		}

		private void rebuild() {
			requiresRebuild = true;
		}

		private void LateUpdate() {
			if (requiresRebuild) {
				requiresRebuild = false;
				
				builderListPanel.clear();
				addItems();
			}
		}

		protected override List<string> getCollapsedCategoriesList() {
			return Settings.Instance.collapsedDecoCategories;
		}
	}
}
