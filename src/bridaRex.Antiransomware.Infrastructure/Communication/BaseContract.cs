/*
 * Declares enums for compression, encryption and record status, plus an abstract base class with
 * nullable audit fields. Status uses explicit values, and its Active value of 1 matches
 * ShieldedFile's default.
 */
using System;

namespace bridaRex.Antiransomware.Infrastructure.Communication
{
    public enum CompressionEngine
    {
        None,
        Zip,
        GZip,
        Brotli
    }
    public enum EncryptionType
    {
        None,
        ChaCha20Poly1305,
        Rsa,
        Aes
    }
    public enum Status
    {
        Active = 1,
        Passive = 0,
        Deleted = -1
    }
    public abstract class BaseContract
    {

        protected  BaseContract()
        {

        }
        public Int32? CreatedUserId { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Int32? UpdatedUserId { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
