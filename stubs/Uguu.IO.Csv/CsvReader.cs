// Stand-in for the outside library Uguu.IO.Csv: a forward-only CSV reader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Uguu.IO.Csv
{
	/// <summary>Reads CSV records one by one from a TextReader (the caller chooses the encoding). Fields are separated by
	/// commas; a quoted field may hold commas, line breaks and doubled quotes.</summary>
	public class CsvReader : IDisposable
	{
		readonly TextReader reader;
		readonly List<string> fields = new List<string>();

		public CsvReader(TextReader reader) { this.reader = reader; }

		/// <summary>Moves to the next record; false at the end of the text.</summary>
		public bool Read()
		{
			fields.Clear();
			if (reader.Peek() < 0) return false;
			var field = new StringBuilder();
			bool quoted = false;
			while (true)
			{
				int c = reader.Read();
				if (quoted)
				{
					if (c < 0) break;
					if (c != '"') field.Append((char)c);
					else if (reader.Peek() == '"') field.Append((char)reader.Read());
					else quoted = false;
				}
				else if (c == '"') quoted = true;
				else if (c == ',') { fields.Add(field.ToString()); field.Clear(); }
				else if (c < 0 || c == '\n') break;
				else if (c == '\r') { if (reader.Peek() == '\n') reader.Read(); break; }
				else field.Append((char)c);
			}
			fields.Add(field.ToString());
			return true;
		}

		/// <summary>Number of fields of the current record.</summary>
		public int FieldCount { get { return fields.Count; } }

		/// <summary>A field of the current record.</summary>
		public string this[int index] { get { return fields[index]; } }

		public void Dispose() { reader.Dispose(); }
	}
}
