/*
 * COM-visible setting for a caller-supplied transport: it keeps a timeout and declares open,
 * write, read, close and comparison hooks that do nothing in this base class.
 */
namespace POSLink2.CommSetting
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("3C07D7E7-6774-4544-A409-E265DABFDD3F")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class CustomerCommSetting : CommSetting
    {
        public int Timeout
        {
            set
            {
                this._timeout = value;
            }

            get
            {
                return this._timeout;
            }
        }

        /// <summary>
        /// Always false here, so no two settings match unless a subclass overrides this.
        /// </summary>
        public virtual bool IsSameCommunication(CustomerCommSetting setting)
        {
            return false;
        }

        public virtual void Open()
        {
        }

        public virtual void Write(byte[] buffer, int offset, int count)
        {
        }

        /// <summary>
        /// Base reports 0 bytes read.
        /// </summary>
        public virtual int Read(byte[] buffer, int offset, int count)
        {
            return 0;
        }

        public virtual void Close()
        {
        }
    }
}
