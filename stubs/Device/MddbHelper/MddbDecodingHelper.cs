// Stand-in for the instrument's codec helper library: byte arrays into the decoders' octet buffers, and the XML form into message objects.
using System;
using System.Xml.Linq;

namespace VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper
{
    public static class MddbDecodingHelper
    {
        public static mddb_lterrcasn1.SWIGTYPE_p_unsigned_char ToMddbByteArrayLteRrcAsn1(byte[] bytes) => new mddb_lterrcasn1.SWIGTYPE_p_unsigned_char(bytes);

        public static mddb_nrrrcasn1.SWIGTYPE_p_unsigned_char ToMddbByteArrayNrRrcAsn1(byte[] bytes) => new mddb_nrrrcasn1.SWIGTYPE_p_unsigned_char(bytes);

        public static mddb_eps_nas_all.SWIGTYPE_p_unsigned_char ToMddbByteArrayEpsNasAll(byte[] bytes) => new mddb_eps_nas_all.SWIGTYPE_p_unsigned_char(bytes);

        public static mddb_nas5g.SWIGTYPE_p_unsigned_char ToMddbByteArrayNrNasAll(byte[] bytes) => new mddb_nas5g.SWIGTYPE_p_unsigned_char(bytes);
    }

    /// <summary>
    /// Reads the XML form of a message (root element = message type, one element per present member, "item" per
    /// SEQUENCE OF element, leaf values as text) into a new message object of that protocol.
    /// </summary>
    public static class MddbXmlConverter
    {
        public static mddb_lterrcasn1.CodecObject ToLteRrcAsn1Object(this XDocument document) => (mddb_lterrcasn1.CodecObject)Read(document, "mddb_lterrcasn1");

        public static mddb_nrrrcasn1.CodecObject ToNrRrcAsn1Object(this XDocument document) => (mddb_nrrrcasn1.CodecObject)Read(document, "mddb_nrrrcasn1");

        public static mddb_eps_nas_all.CodecObject ToEpsNasAllObject(this XDocument document) => (mddb_eps_nas_all.CodecObject)Read(document, "mddb_eps_nas_all");

        public static mddb_nas5g.CodecObject ToNas5gObject(this XDocument document) => (mddb_nas5g.CodecObject)Read(document, "mddb_nas5g");

        /// <summary>The message the document holds, in the protocol its root's protocol attribute names.</summary>
        internal static MddbNode ToMddbObject(this XDocument document)
        {
            var protocol = (string)document?.Root?.Attribute("protocol");
            switch (protocol)
            {
                case "LteRrcAsn1":
                    return Read(document, "mddb_lterrcasn1");
                case "NrRrcAsn1":
                    return Read(document, "mddb_nrrrcasn1");
                case "EpsNasAll":
                    return Read(document, "mddb_eps_nas_all");
                case "Nas5g":
                case "Nas5gAll":
                    return Read(document, "mddb_nas5g");
                default:
                    throw new ArgumentException($"the message XML names no known protocol ({protocol ?? "none"})", nameof(document));
            }
        }

        private static MddbNode Read(XDocument document, string mddbNamespace)
        {
            if (document?.Root == null)
            {
                throw new ArgumentNullException(nameof(document), "no message XML");
            }

            return MddbNode.FromXml(document.Root, mddbNamespace);
        }
    }
}
