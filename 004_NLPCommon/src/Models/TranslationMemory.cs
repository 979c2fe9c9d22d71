/*
 * Writes segment pairs into a TMX document and reads pairs back from a TMX file; TranslationMemory
 * only records a file path with its load status and error.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NLP.Common.Models
{
	public class TranslationMemory
	{
		public string Path { get; private set; }
		public bool IsLoaded { get; set; }
		public string Error { get; set; }

		public TranslationMemory(string path)
		{
			Path = path;
		}
	}

	public static class TranslationMemoryUtils
	{
		/// <summary>
		/// Builds a header for the source language, stamped with the current local time. The units
		/// are sorted by source text, and each holds one tuv per language, marked with xml:lang.
		/// </summary>
		public static XDocument CreateTmx(string srcLang, string trgLang, IEnumerable<(string Id, string Src, string Trg)> segments)
		{
			XElement body = new XElement("body");
			XDocument doc = new XDocument(new XElement("tmx",
				new XElement("header",
					new XAttribute("srclang", srcLang),
					new XAttribute("adminlang", "en"),
					new XAttribute("creationtool", "IP.Translator (c) IP.alvarel GmbH"),
					new XAttribute("creationtoolversion", "2.05"),
					new XAttribute("datatype", "PlainText"),
					new XAttribute("segtype", "sentence"),
					new XAttribute("creationdate", $"{DateTime.Now:yyyyMMddTHHmmss}"),
					new XAttribute("o-tmf", "docx"),
					new XAttribute("o-encoding", "utf-8")),
					body));

			foreach (var seg in segments.OrderBy(s => s.Src))
			{
				XElement tu = new XElement("tu",
					new XAttribute("tuid", seg.Id),
					new XElement("tuv",
						new XAttribute(XNamespace.Xml + "lang", srcLang),
						new XElement("seg", seg.Src)),
					new XElement("tuv",
						new XAttribute(XNamespace.Xml + "lang", trgLang),
						new XElement("seg", seg.Trg)));

				body.Add(tu);
			}

			return doc;
		}

		/// <summary>
		/// Because this is an iterator, the file is only read when enumeration starts, and it is
		/// read again on each new enumeration.
		/// </summary>
		public static IEnumerable<(string Id, string Src, string Trg)> Load(string path, string srcLang, string trgLang)
		{
			var doc = XDocument.Load(path);
			foreach (XElement xTu in doc.Descendants("tu"))
			{
				// A unit without a tuid gets a fresh GUID, so its id differs between loads.
				string id = (string)xTu.Attribute("tuid") ?? $"{Guid.NewGuid()}";

				// Only the first tuv matching each language is used; further variants in that
				// language are ignored.
				string source = xTu.Elements("tuv").Where(x => (string)x.Attribute(XNamespace.Xml + "lang") == srcLang).Select(x => (string)x.Element("seg")).FirstOrDefault();
				string target = xTu.Elements("tuv").Where(x => (string)x.Attribute(XNamespace.Xml + "lang") == trgLang).Select(x => (string)x.Element("seg")).FirstOrDefault();

				// Units missing either language, or whose text is only whitespace, are skipped.
				if (!string.IsNullOrWhiteSpace(source) && !string.IsNullOrWhiteSpace(target))
				{
					yield return (id, source, target);
				}
			}
		}
	}

}
