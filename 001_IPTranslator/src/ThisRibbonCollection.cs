/*
 * Exposes the TranslatorRibbon as a typed property of an Office ribbon collection, which is built
 * from a supplied ribbon factory.
 */
namespace IPTranslator {
    using Microsoft.Office.Tools.Ribbon;
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase {
        
        internal TranslatorRibbon TranslatorRibbon {
            get {
                // Looks the ribbon up by its type through the base collection on every access.
                return this.GetRibbon<TranslatorRibbon>();
            }
        }
        
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : 
                base(factory) {
        }
    }
}
