// Stand-in for the imaging service: its store of studies, read from a CSV file whose header row
// names the JSON fields of a study (patientICN, studyId, imageCount, isSensitive, studyClass,
// studyType, studyDescription, procedureDescription, specialtyDescription, detailsUrl, reportUrl,
// manageUrl, viewerUrl, thumbnailUrl, studyDate, acquisitionDate). imageCount is written as a
// JSON number, isSensitive as true/false, every other field as a string; an empty field is null.
using System.Text;
using System.Text.Json;

static class StudyFile
{
    public static List<Dictionary<string, string>> Load(string path)
    {
        List<List<string>> rows = ParseCsv(File.ReadAllText(path, Encoding.UTF8));
        var studies = new List<Dictionary<string, string>>();
        if (rows.Count == 0)
        {
            return studies;
        }
        List<string> header = rows[0];
        foreach (List<string> row in rows.Skip(1))
        {
            if (row.Count != header.Count)
            {
                throw new FormatException($"{path}: a row has {row.Count} fields, the header {header.Count}");
            }
            var study = new Dictionary<string, string>();
            for (int i = 0; i < header.Count; i++)
            {
                study[header[i]] = row[i];
            }
            studies.Add(study);
        }
        return studies;
    }

    public static void Write(Utf8JsonWriter writer, Dictionary<string, string> study)
    {
        writer.WriteStartObject();
        foreach ((string name, string value) in study)
        {
            if (value.Length == 0)
            {
                writer.WriteNull(name);
            }
            else if (name == "imageCount")
            {
                writer.WriteNumber(name, int.Parse(value));
            }
            else if (name == "isSensitive")
            {
                writer.WriteBoolean(name, value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                writer.WriteString(name, value);
            }
        }
        writer.WriteEndObject();
    }

    // RFC 4180: fields split by commas, quoted fields may hold commas, line breaks and doubled
    // quotes; blank lines are skipped.
    static List<List<string>> ParseCsv(string text)
    {
        var rows = new List<List<string>>();
        var row = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                else if (c == '"') { quoted = false; }
                else { field.Append(c); }
            }
            else if (c == '"') { quoted = true; }
            else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
            else if (c == '\n' || c == '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') { i++; }
                EndRow();
            }
            else { field.Append(c); }
        }
        EndRow();
        return rows;

        void EndRow()
        {
            row.Add(field.ToString());
            field.Clear();
            if (row.Count > 1 || row[0].Length > 0)
            {
                rows.Add(row);
            }
            row = new List<string>();
        }
    }
}
