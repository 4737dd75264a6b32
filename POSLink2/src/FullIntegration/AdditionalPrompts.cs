using System;

namespace POSLink2.FullIntegration
{
    /// <summary>
    /// Additional prompts
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("90B80C9D-9780-4BDB-8242-B26EC34A038C")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class AdditionalPrompts
    {
        private string _expiryDatePrompt;
        private string _cvvPrompt;
        private string _zipCodePrompt;
        #region "Properties"
        /// <summary>
        /// Expiration date prompt
        /// </summary>
        public string ExpiryDatePrompt { get => _expiryDatePrompt; set => _expiryDatePrompt = value; }
        /// <summary>
        /// CVV prompt
        /// </summary>
        public string CvvPrompt { get => _cvvPrompt; set => _cvvPrompt = value; }
        /// <summary>
        /// Zip Code prompt; For any prompt, blank value means no prompt on pin pad.
        /// </summary>
        public string ZipCodePrompt { get => _zipCodePrompt; set => _zipCodePrompt = value; }
        #endregion

        /// <summary>
        /// All three prompts start empty, so each still holds its position among the separators
        /// when unset.
        /// </summary>
        public AdditionalPrompts()
        {
            _expiryDatePrompt = "";
            _cvvPrompt = "";
            _zipCodePrompt = "";
        }

        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <returns></returns>
        internal string MakeAdditionalPrompts()
        {
            string strAdditionalPrompts;
            strAdditionalPrompts = "" + ExpiryDatePrompt + "\u001F" + CvvPrompt + "\u001F" + ZipCodePrompt;
            // The separator passed for cleanup must match the join character used above.
            string removeClassField = "";
            removeClassField += '\u001F';
            strAdditionalPrompts = Common.RemoveUslessSeparator(strAdditionalPrompts, removeClassField);
            return strAdditionalPrompts;
        }
    }
}
