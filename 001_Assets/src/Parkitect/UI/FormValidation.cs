/*
 * Shows a form error by instantiating the shared message prefab and attaching it over the given
 * RectTransform; the message then fades out and removes itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class FormValidation : MonoBehaviour
    {
        public static void showError(RectTransform rectTransform, string errorMessage)
        {
            FormValidationMessage formValidationMessage = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.formValidationErrorMessageGO);
            formValidationMessage.setMessage(rectTransform, errorMessage);
        }
    }
}
