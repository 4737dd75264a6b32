namespace POSLink2.Util
{
    /// <summary>
    /// Class CardInfo.
    /// </summary>
    public class CardInfo
    {
        /// <summary>
        /// The _card bin
        /// </summary>
        private string _cardBin;

        /// <summary>
        /// The _new card bin
        /// </summary>
        private string _newCardBin;

        /// <summary>
        /// The _program type
        /// </summary>
        private string _programType;

        /// <summary>
        /// The _host program type
        /// </summary>
        private string _hostProgramType;

        /// <summary>
        /// Gets or sets the card bin.
        /// </summary>
        /// <value>The card bin.</value>
        public string CardBin
        {
            // All four values are raw strings copied by AdditionalInfoRspSplit.Unpack from the
            // CARDBIN, NEWCARDBIN, PROGRAMTYPE and HOSTPROGRAMTYPE entries. Each stays null until
            // its key arrives with a non-empty value. The setters accept anything, including null.
            get
            {
                return this._cardBin;
            }
            set
            {
                this._cardBin = value;
            }
        }

        /// <summary>
        /// Gets or sets the new card bin.
        /// </summary>
        /// <value>The new card bin.</value>
        public string NewCardBin
        {
            get
            {
                return this._newCardBin;
            }
            set
            {
                this._newCardBin = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the program.
        /// </summary>
        /// <value>The type of the program.</value>
        public string ProgramType
        {
            get
            {
                return this._programType;
            }
            set
            {
                this._programType = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the host program.
        /// </summary>
        /// <value>The type of the host program.</value>
        public string HostProgramType
        {
            get
            {
                return this._hostProgramType;
            }
            set
            {
                this._hostProgramType = value;
            }
        }
    } // End of Class CardInfo
}
