// Does Word's part and no more: creates the stand-in Word with a document, starts the add-in as VSTO
// would, lets the ribbon load and prints its state.
using System;
using System.Linq;
using IPTranslator;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Tools.Word;
using Word = Microsoft.Office.Interop.Word;

var word = new Word.Application();
word.Documents.Add().Content.Text = "The valve opens. It closes again.\r";

var factory = new ApplicationFactory();
var addIn = new ThisAddIn(factory, new ServiceCollection().AddSingleton(word).BuildServiceProvider());
addIn.Start();

var ribbon = factory.GetRibbonFactory().Ribbons.Single();
ribbon.RaiseLoad();

var mode = ribbon.Controls.OfType<RibbonToggleButton>().First(c => c.Name == "translationModeToggleButton2");
Console.WriteLine($"Translation mode: {(mode.Checked ? "on" : "off")}");
foreach (var control in ribbon.Controls)
{
    Console.WriteLine($"  {control.Label,-36} {(control.Enabled ? "enabled" : "disabled")}");
}
addIn.Stop();
