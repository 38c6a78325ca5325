/*
 * Holds an access token string with two 64-bit numbers, ExpiresIn and ObtainedAt, and converts it
 * to and from the Thrift wire format as a struct with field IDs 1, 2 and 3. Each property setter
 * also raises a matching flag in __isset. Write and ToString use those flags to decide which
 * fields are present, so a value counts only once it has gone through its setter. Read fills the
 * object through the same setters, so decoded fields are marked present, while fields missing from
 * the input keep their earlier value and flag.
 */
namespace Sync.Desktop.Core.Thrift.Common.Gen
{
    #region SuppressWarnings

    // ReSharper disable InconsistentNaming

    #endregion

    using global::System;
    using global::System.Text;
    using global::System.Reflection;
    using global::System.Collections;
    using global::Thrift;
    using global::Thrift.Collections;
    using global::System.Runtime.Serialization;
    using global::Thrift.Protocol;
    using global::Thrift.Transport;
    using global::System.ComponentModel;
    

    [Serializable]
    public class AccessToken : TBase
    {
        /// <summary>
        /// Assigning these backing fields directly leaves the __isset flags unchanged, so Write and
        /// ToString would ignore the new value.
        /// </summary>
        private string _token;
        private long _expiresIn;
        private long _obtainedAt;

        public string Token
        {
            get
            {
                return _token;
            }
            set
            {
                __isset.token = true;
                this._token = value;
            }
        }

        public long ExpiresIn
        {
            get
            {
                return _expiresIn;
            }
            set
            {
                __isset.expiresIn = true;
                this._expiresIn = value;
            }
        }

        public long ObtainedAt
        {
            get
            {
                return _obtainedAt;
            }
            set
            {
                __isset.obtainedAt = true;
                this._obtainedAt = value;
            }
        }


        /// <summary>
        /// Public presence flags, one per field. A zero value is still written when its flag is
        /// true; for example, ExpiresIn = 0 set through the property produces field 2 with value 0.
        /// </summary>
        public Isset __isset;
        [Serializable]
        public struct Isset
        {
            public bool token;
            public bool expiresIn;
            public bool obtainedAt;
        }

        public AccessToken()
        {
        }

        public void Read(TProtocol iprot)
        {
            // Depth is raised before decoding and lowered in the finally block, so the protocol's
            // nesting counter stays balanced even when a read throws.
            iprot.IncrementRecursionDepth();
            try
            {
                TField field;
                iprot.ReadStructBegin();
                while (true)
                {
                    field = iprot.ReadFieldBegin();
                    // A Stop field ends the struct; any other field is dispatched by its numeric
                    // ID.
                    if (field.Type == TType.Stop)
                    { 
                        break;
                    }
                    switch (field.ID)
                    {
                        case 1:
                            // The value is read only when the wire type matches; a field with the
                            // wrong type is skipped, so the stream stays aligned for the next
                            // field.
                            if (field.Type == TType.String) {
                                Token = iprot.ReadString();
                            } else { 
                                TProtocolUtil.Skip(iprot, field.Type);
                            }
                            break;
                        case 2:
                            if (field.Type == TType.I64) {
                                ExpiresIn = iprot.ReadI64();
                            } else { 
                                TProtocolUtil.Skip(iprot, field.Type);
                            }
                            break;
                        case 3:
                            if (field.Type == TType.I64) {
                                ObtainedAt = iprot.ReadI64();
                            } else { 
                                TProtocolUtil.Skip(iprot, field.Type);
                            }
                            break;
                        // Unknown IDs are skipped rather than rejected, so input that carries
                        // extra fields still decodes.
                        default: 
                            TProtocolUtil.Skip(iprot, field.Type);
                            break;
                    }
                    iprot.ReadFieldEnd();
                }
                iprot.ReadStructEnd();
            }
            finally
            {
                iprot.DecrementRecursionDepth();
            }
        }

        public void Write(TProtocol oprot) {
            oprot.IncrementRecursionDepth();
            try
            {
                TStruct struc = new TStruct("AccessToken");
                oprot.WriteStructBegin(struc);
                // One TField instance is reused for every field, with its name, type and ID
                // overwritten before each WriteFieldBegin.
                TField field = new TField();
                // Token needs both its flag and a non-null value, while the two numbers need only
                // their flags.
                if (Token != null && __isset.token) {
                    field.Name = "token";
                    field.Type = TType.String;
                    field.ID = 1;
                    oprot.WriteFieldBegin(field);
                    oprot.WriteString(Token);
                    oprot.WriteFieldEnd();
                }
                if (__isset.expiresIn) {
                    field.Name = "expiresIn";
                    field.Type = TType.I64;
                    field.ID = 2;
                    oprot.WriteFieldBegin(field);
                    oprot.WriteI64(ExpiresIn);
                    oprot.WriteFieldEnd();
                }
                if (__isset.obtainedAt) {
                    field.Name = "obtainedAt";
                    field.Type = TType.I64;
                    field.ID = 3;
                    oprot.WriteFieldBegin(field);
                    oprot.WriteI64(ObtainedAt);
                    oprot.WriteFieldEnd();
                }
                // The Stop marker ends the struct, which is what terminates a reader's field loop.
                oprot.WriteFieldStop();
                oprot.WriteStructEnd();
            }
            finally
            {
                oprot.DecrementRecursionDepth();
            }
        }

        public override string ToString() {
            StringBuilder __sb = new StringBuilder("AccessToken(");
            // __first makes ", " appear only between printed fields; with nothing set, the result
            // is "AccessToken()".
            bool __first = true;
            if (Token != null && __isset.token) {
                if(!__first) { __sb.Append(", "); }
                __first = false;
                __sb.Append("Token: ");
                __sb.Append(Token);
            }
            if (__isset.expiresIn) {
                if(!__first) { __sb.Append(", "); }
                __first = false;
                __sb.Append("ExpiresIn: ");
                __sb.Append(ExpiresIn);
            }
            if (__isset.obtainedAt) {
                if(!__first) { __sb.Append(", "); }
                __first = false;
                __sb.Append("ObtainedAt: ");
                __sb.Append(ObtainedAt);
            }
            __sb.Append(")");
            return __sb.ToString();
        }

    }

}
