/*
 * Shows one savegame file in a list with its header data, preview image and a delete button.
 * Double-clicks are reported through OnDoubleClicked, and a completed delete recycles the row.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	/// <summary>
	/// A save game entry.
	/// </summary>
	public class SavegameEntry : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField] private Text parkNameText;
		[SerializeField] private Text parkDateText;
		[SerializeField] private Text fileNameText;
		[SerializeField] private Text fileDateText;
		[SerializeField] private RawImage parkIcon;
		[SerializeField] private DeleteGameContentButton deleteButton;

		public delegate void OnDoubleClickedHandler();
		public event OnDoubleClickedHandler OnDoubleClicked;

		
		public Toggle toggle { get; private set; }
		public SavegameFile savegameFile { get; private set; }

		private void Awake()
		{
			// The row's Toggle is exposed through this property.
			this.toggle = GetComponent<Toggle>();
			deleteButton.OnDeleted += onDeleted;
		}

		public void Initialize(SavegameFile savegameFile)
		{
			this.savegameFile = savegameFile;
			this.deleteButton.setGameContent(savegameFile);
			parkNameText.text = savegameFile.savegameHeader.name;
			parkDateText.text = TextUtility.formatDate(savegameFile.savegameHeader.parkDate);
			fileNameText.text = System.IO.Path.GetFileName(savegameFile.path);
			// The header's date is read as DateTime ticks and formatted with the current culture.
			fileDateText.text = new DateTime(savegameFile.savegameHeader.date).ToString();
			var tex = savegameFile.getPreviewImage();
			// Without a preview image, the icon keeps its existing texture.
			if (tex != null)
				parkIcon.texture = tex;
		}
		
		public void OnPointerClick(PointerEventData eventData)
		{
			// Only a click count of exactly 2 fires, so a third rapid click does not fire again.
			if (eventData.clickCount == 2 && this.OnDoubleClicked != null)
				this.OnDoubleClicked();
		}

		public void onDeleted()
		{
			// Recycles the row's object instead of destroying it.
			this.gameObject.Recycle();
		}
	}
}
