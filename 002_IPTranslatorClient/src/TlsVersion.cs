/*
 * Holds TLS 1.2 as the compile-time SecurityProtocolType constant Current.
 */
using System.Net;

namespace IPTranslator.Client {
    public class TlsVersion {
        public const SecurityProtocolType Current = SecurityProtocolType.Tls12;
    }
}
