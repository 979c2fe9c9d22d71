using System.Runtime.ConstrainedExecution;

namespace IPTranslator.Client
{
    /// <summary>
    /// Indicates how the client is connected to the central IPTranslator service inteface.
    /// </summary>
    public enum TranslatorClientType
    {
        WebApi,
        /// <summary>
        /// Members describe the kind of connection to the service.
        /// </summary>
        NamedPipe
    }
}
