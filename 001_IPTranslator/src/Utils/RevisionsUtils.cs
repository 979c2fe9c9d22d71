/*
 * Saves a Word document's revision-tracking and revision-display settings when an instance is
 * created, and Dispose writes them back, which suits a using block. Off switches both settings
 * off; TrackingOff switches off only tracking. Failures reading or restoring the settings are
 * ignored, leaving ShowRevisions false if it could not be read.
 */
using Microsoft.Office.Interop.Word;
using System;

namespace IPTranslator.Utils
{
  public class RevisionsUtils: IDisposable
  {
    public Document Document { get; private set; }
    public bool ShowRevisions { get; private set; }
    public bool TrackRevisions { get; private set; }
    private RevisionsUtils(Document document)
    {
      Document = document;
      TrackRevisions = document.TrackRevisions;
      try
      {
        ShowRevisions = document.ShowRevisions;
      }
      catch (Exception) {}
    }

    public static RevisionsUtils Off(Document document)
    {
      var rev = new RevisionsUtils(document);

      document.ShowRevisions = false;
      document.TrackRevisions = false;

      return rev;
    }

    public static RevisionsUtils TrackingOff(Document document)
    {
      var rev = new RevisionsUtils(document);

      document.TrackRevisions = false;

      return rev;
    }

    public void Dispose()
    {
      try
      {
        Document.ShowRevisions = ShowRevisions;
        Document.TrackRevisions = TrackRevisions;
      } catch (Exception) { }
    }
  }
}
