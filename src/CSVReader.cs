using System.Collections.Generic;
using System.Text;

// Reads one sheet of the reference data: the sheet starts at a line "[Name]", its first row names the columns, and each
// following line up to the next sheet is a row of comma-separated cells ("..." holds commas, "" a quote).
public class CSVReader
{
	public static string[,] GetDataReference (string sheetName, string data, out int rows)
	{
		List<List<string>> table = new List<List<string>> ();
		bool inSheet = false, header = false;
		foreach (string raw in data.Split ('\n')) {
			string line = raw.TrimEnd ('\r');
			if (line.StartsWith ("[") && line.TrimEnd ().EndsWith ("]")) {
				inSheet = line.Trim ().Trim ('[', ']') == sheetName;
				header = inSheet;
				continue;
			}
			if (!inSheet || line.Trim ().Length == 0) continue;
			if (header) {
				header = false;
				continue;
			}
			table.Add (SplitLine (line));
		}
		int columns = 0;
		foreach (List<string> row in table) if (row.Count > columns) columns = row.Count;
		rows = table.Count;
		string[,] result = new string[rows, columns];
		for (int i = 0; i < rows; i++)
			for (int j = 0; j < columns; j++) result [i, j] = j < table [i].Count ? table [i] [j] : string.Empty;
		return result;
	}

	static List<string> SplitLine (string line)
	{
		List<string> cells = new List<string> ();
		StringBuilder cell = new StringBuilder ();
		bool quoted = false;
		for (int i = 0; i < line.Length; i++) {
			char c = line [i];
			if (quoted) {
				if (c == '"' && i + 1 < line.Length && line [i + 1] == '"') { cell.Append ('"'); i++; }
				else if (c == '"') quoted = false;
				else cell.Append (c);
			} else if (c == '"') quoted = true;
			else if (c == ',') { cells.Add (cell.ToString ()); cell.Length = 0; }
			else cell.Append (c);
		}
		cells.Add (cell.ToString ());
		return cells;
	}
}
