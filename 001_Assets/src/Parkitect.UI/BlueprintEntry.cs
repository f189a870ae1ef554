/*
 * One row in the blueprint picker. It shows a blueprint file's name, manufacturer, approximate
 * cost, path and date from its header, exposes the row's toggle for selection, and raises
 * OnDoubleClicked on a double click.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class BlueprintEntry : UnityEngine.MonoBehaviour, IPointerClickHandler
    {
        public delegate void OnDoubleClickedHandler();
        public event OnDoubleClickedHandler OnDoubleClicked;
        
        [SerializeField]
        private Text blueprintNameText;
        [SerializeField]
        private Text manufacturerNameText;
        [SerializeField]
        private Text approximateCostText;
        [SerializeField]
        private Text fileNameText;
        [SerializeField]
        private Text fileDateText;

        public Toggle toggle { get; private set; }
        public string filePath { get; private set; }
        /// <summary>
        /// filePath and header are set only through Initialize and stay null until it is called.
        /// </summary>
        public BlueprintHeader header { get; private set; }

        private void Awake()
        {
            // The Toggle must be on the same GameObject as this entry; the picker reaches it
            // through this property to group and select rows.
            toggle = GetComponent<Toggle>();
        }

        public void Initialize(string filePath, BlueprintHeader header)
        {
            this.filePath = filePath;
            this.header = header;

            blueprintNameText.text = header.name;
            // A tilde is put in front of the formatted money value, since the header only stores
            // an approximate cost.
            approximateCostText.text = '~' + TextUtility.formatMoney(header.approximateCost);
            fileNameText.text = filePath;
            // header.date is read as DateTime ticks, which are 100-nanosecond units since year 1,
            // and shown in the current culture's default format.
            fileDateText.text = new DateTime(header.date).ToString();

            // Rows without a manufacturer hide that text object entirely instead of showing an
            // empty field.
            if (string.IsNullOrEmpty(header.manufacturerName))
                manufacturerNameText.gameObject.SetActive(false);
            else
                manufacturerNameText.text = header.manufacturerName;
        }

        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // clickCount counts clicks in quick succession, so only the second click of a pair
            // fires the event; a third click does not.
            if (eventData.clickCount == 2 && OnDoubleClicked != null)
                OnDoubleClicked();
        }
    }
}
