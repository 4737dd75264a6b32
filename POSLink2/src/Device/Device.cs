/*
 * Groups the printer, camera, card and Mifare card accessors for one terminal; each is created
 * once in the constructor and reads that terminal's batch mode, queue and communication.
 */
namespace POSLink2.Device
{
    public class Device
    {
        private Printer _printer;

        private Camera _camera;

        private Card _card;

        private MifareCard _mifareCard;

        private Terminal _terminal;

        public Printer Printer
        {
            get
            {
                return this._printer;
            }
        }

        public Camera Camera
        {
            get
            {
                return this._camera;
            }
        }

        public Card Card
        {
            get
            {
                return this._card;
            }
        }

        public MifareCard MifareCard
        {
            get
            {
                return this._mifareCard;
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly can build it; the same terminal reference goes
        /// to all four accessors.
        /// </summary>
        internal Device(Terminal terminal)
        {
            this._terminal = terminal;
            this._printer = new Printer(this._terminal);
            this._camera = new Camera(this._terminal);
            this._card = new Card(this._terminal);
            this._mifareCard = new MifareCard(this._terminal);
        }
    }
}
