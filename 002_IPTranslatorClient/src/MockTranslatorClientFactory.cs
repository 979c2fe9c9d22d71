/*
 * Supplies MockTranslatorClient objects through the TranslatorClientFactory base, building a new
 * instance on every Create call.
 */
using System.Collections.Concurrent;

namespace IPTranslator.Client
{
    public class MockTranslatorClientFactory : TranslatorClientFactory
    {
        public MockTranslatorClientFactory()
        {
        }

        public override ITranslatorClient Create()
        {
            return new MockTranslatorClient();
        }
    }
}
