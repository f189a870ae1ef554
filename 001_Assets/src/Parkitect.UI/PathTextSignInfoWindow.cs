/*
 * Edits a path text sign. setObject copies the sign's text and its six per-group no-entry flags
 * into the input field and toggles, and the UI handlers write changes back to the sign. Changing
 * any no-entry toggle also replaces the input field's text with a generated label that says who
 * may enter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class PathTextSignInfoWindow : ObjectInfoWindow<PathTextSign>
    {
        /// <summary>
        /// Shows the sign's text and receives the generated no-entry labels.
        /// </summary>
        [SerializeField] private InputField textInput;

        [SerializeField] private Toggle noEntryForGuestsToggle;
        [SerializeField] private Toggle noEntryForJanitorsToggle;
        [SerializeField] private Toggle noEntryForHaulersToggle;
        [SerializeField] private Toggle noEntryForMechanicsToggle;
        [SerializeField] private Toggle noEntryForSecurityToggle;
        [SerializeField] private Toggle noEntryForEntertainersToggle;

        /// <summary>
        /// Shown and hidden only by onToggleSymbolPanel.
        /// </summary>
        [SerializeField] private GameObject symbolPanel;
        public override void setObject(PathTextSign pathTextSign)
        {
            base.setObject(pathTextSign);

            // Null or empty sign text leaves the field's current contents as they are instead of
            // clearing them.
            if (!string.IsNullOrEmpty(pathTextSign.text))
            {
                textInput.text = pathTextSign.text;
            }

            // The handlers below compare against the sign before acting. Setting isOn here to the
            // sign's own values therefore never reaches setNoEntryText and never overwrites the
            // loaded text.
            noEntryForGuestsToggle.isOn = pathTextSign.isNoEntryForGuests;
            noEntryForJanitorsToggle.isOn = pathTextSign.isNoEntryForJanitors;
            noEntryForHaulersToggle.isOn = pathTextSign.isNoEntryForHaulers;
            noEntryForMechanicsToggle.isOn = pathTextSign.isNoEntryForMechanics;
            noEntryForSecurityToggle.isOn = pathTextSign.isNoEntryForSecurity;
            noEntryForEntertainersToggle.isOn = pathTextSign.isNoEntryForEntertainers;
        }

        // -------- ui actions -------- //

        public void onTextChanged(string text)
        {
            // Passes every edit straight to the sign, including an empty string.
            getObject().setText(text);
        }
        
        /// <summary>
        /// Returns early when the toggle already matches the sign. Otherwise it stores the flag and
        /// regenerates the label; the five staff handlers below follow the same pattern.
        /// </summary>
        public void onNoEntryForGuestsChanged(bool noEntry)
        {
            if(getObject().isNoEntryForGuests == noEntry)
                return;
            
            getObject().setIsNoEntryForGuests(noEntry);
            setNoEntryText();
        }
        
        public void onNoEntryForJanitorsChanged(bool noEntry)
        {
            if(getObject().isNoEntryForJanitors == noEntry)
                return;
            
            getObject().setIsNoEntryForJanitors(noEntry);
            setNoEntryText();
        }
        
        public void onNoEntryForHaulersChanged(bool noEntry)
        {
            if(getObject().isNoEntryForHaulers == noEntry)
                return;
            
            getObject().setIsNoEntryForHaulers(noEntry);
            setNoEntryText();
        }
        
        public void onNoEntryForMechanicsChanged(bool noEntry)
        {
            if(getObject().isNoEntryForMechanics == noEntry)
                return;
            
            getObject().setIsNoEntryForMechanics(noEntry);
            setNoEntryText();
        }
        
        public void onNoEntryForSecurityChanged(bool noEntry)
        {
            if(getObject().isNoEntryForSecurity == noEntry)
                return;
            
            getObject().setIsNoEntryForSecurity(noEntry);
            setNoEntryText();
        }
        
        public void onNoEntryForEntertainersChanged(bool noEntry)
        {
            if(getObject().isNoEntryForEntertainers == noEntry)
                return;
            
            getObject().setIsNoEntryForEntertainers(noEntry);
            setNoEntryText();
        }
        
        /// <summary>
        /// Chooses the label from the guest flag and whether all five staff flags are set. Guests
        /// and all staff blocked gives "No Entry", guests alone gives "Staff Only", and all staff
        /// alone gives "Guests Only". Every other mix, including nothing blocked or only janitors
        /// blocked, gives "Restricted Area". The label is wrapped in ✕ characters.
        /// </summary>
        private void setNoEntryText()
        {
            bool isNoEntryForAllStaff = getObject().isNoEntryForJanitors && getObject().isNoEntryForHaulers && getObject().isNoEntryForMechanics && getObject().isNoEntryForSecurity && getObject().isNoEntryForEntertainers;
            
            if (getObject().isNoEntryForGuests && isNoEntryForAllStaff)
            {
                textInput.text = '✕' + I18N.GetString("No Entry") + '✕';
            }
            else if (getObject().isNoEntryForGuests)
            {
                textInput.text = '✕' + I18N.GetString("Staff Only") + '✕';
            }
            else if (isNoEntryForAllStaff)
            {
                textInput.text = '✕' + I18N.GetString("Guests Only") + '✕';
            }
            else
            {
                textInput.text = '✕' + I18N.GetString("Restricted Area") + '✕';
            }
        }
        
        /// <summary>
        /// Flips the symbol panel between shown and hidden.
        /// </summary>
        public void onToggleSymbolPanel()
        {
            symbolPanel.SetActive(!symbolPanel.activeSelf);
        }
    }
}
