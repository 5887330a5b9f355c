// Part of the SQL Server stand-in (see Program.cs): turns a T-SQL batch into PostgreSQL statements
// at the token level. A tokenizer keeps literals intact; statements are split at ';' or at a
// statement keyword on paren depth 0; each statement is rewritten token by token, with function
// calls handled by name (see Call). Add a case to Call or Word to cover more T-SQL.
using System.Text;

enum TK { Word, Ident, Str, Num, Param, Op, LP, RP, Comma, Semi, Dot }

record Tok(TK K, string V)
{
    public bool Is(string w) => K == TK.Word && V.Equals(w, StringComparison.OrdinalIgnoreCase);
    public override string ToString() => V;
}

enum StmtKind { Sql, Ignore, Exec, Insert, Begin, Commit, Rollback }

/// <summary>One rewritten statement. Sql uses $1..$n for Params (T-SQL names with '@', or @@ROWCOUNT / @@IDENTITY).</summary>
sealed class Stmt
{
    public StmtKind Kind;
    public string Sql;
    public List<string> Params = [];
    public string Schema, Table;                 // INSERT target
    public string ReturnVar;                     // EXEC @ret = ...
    public List<(string Name, string Expr, string OutVar)> Args = []; // EXEC arguments (Expr in PG SQL)
}

static class TSql
{
    public static List<Tok> Tokenize(string s)
    {
        var t = new List<Tok>();
        for (int i = 0; i < s.Length;)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && At(s, i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && At(s, i + 1) == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                for (i++; i < s.Length; i++)
                {
                    if (s[i] == close) { if (At(s, i + 1) == close) { sb.Append(close); i++; } else { i++; break; } }
                    else sb.Append(s[i]);
                }
                t.Add(new(TK.Ident, sb.ToString()));
                continue;
            }
            if (c == '\'' || ((c == 'N' || c == 'n') && At(s, i + 1) == '\''))
            {
                if (c != '\'') i++;
                var sb = new StringBuilder();
                for (i++; i < s.Length; i++)
                {
                    if (s[i] == '\'') { if (At(s, i + 1) == '\'') { sb.Append('\''); i++; } else { i++; break; } }
                    else sb.Append(s[i]);
                }
                t.Add(new(TK.Str, sb.ToString()));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(s, i + 1))))
            {
                int st = i;
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(At(s, i + 1)) || At(s, i + 1) is '-' or '+')) { i += 2; while (i < s.Length && char.IsDigit(s[i])) i++; }
                t.Add(new(TK.Num, s[st..i]));
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
            {
                int st = i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '#' or '@' or '$')) i++;
                var w = s[st..i];
                t.Add(w.StartsWith("@@") ? new(TK.Word, w.ToUpperInvariant()) : w[0] == '@' ? new(TK.Param, w) : new(TK.Word, w));
                continue;
            }
            switch (c)
            {
                case '(': t.Add(new(TK.LP, "(")); i++; continue;
                case ')': t.Add(new(TK.RP, ")")); i++; continue;
                case ',': t.Add(new(TK.Comma, ",")); i++; continue;
                case ';': t.Add(new(TK.Semi, ";")); i++; continue;
                case '.': t.Add(new(TK.Dot, ".")); i++; continue;
            }
            string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
            if (two is "<>" or "!=" or "<=" or ">=" or "!<" or "!>") { t.Add(new(TK.Op, two == "!<" ? ">=" : two == "!>" ? "<=" : two)); i += 2; continue; }
            t.Add(new(TK.Op, c.ToString())); i++;
        }
        return t;
    }

    static char At(string s, int i) => i < s.Length ? s[i] : '\0';

    static readonly HashSet<string> StmtStart = new(StringComparer.OrdinalIgnoreCase)
        { "SELECT", "INSERT", "UPDATE", "DELETE", "EXEC", "EXECUTE", "SET", "DECLARE", "BEGIN", "COMMIT", "ROLLBACK" };

    /// <summary>Splits a batch into statements (token lists).</summary>
    public static List<List<Tok>> Split(List<Tok> toks)
    {
        var res = new List<List<Tok>>();
        var cur = new List<Tok>();
        int depth = 0;
        foreach (var t in toks)
        {
            if (t.K == TK.LP) depth++;
            if (t.K == TK.RP) depth--;
            if (depth == 0 && t.K == TK.Semi) { if (cur.Count > 0) res.Add(cur); cur = []; continue; }
            if (depth == 0 && cur.Count > 0 && t.K == TK.Word && StmtStart.Contains(t.V) && !Continues(cur, t)) { res.Add(cur); cur = []; }
            cur.Add(t);
        }
        if (cur.Count > 0) res.Add(cur);
        return res;
    }

    static bool Continues(List<Tok> cur, Tok t)
    {
        var first = cur[0]; var prev = cur[^1];
        if (t.Is("SELECT"))
            return prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")
                || (first.Is("INSERT") && !cur.Any(x => x.Is("VALUES") || x.Is("SELECT")));
        if (t.Is("SET")) return first.Is("UPDATE") && !cur.Skip(1).Any(x => x.Is("SET"));
        if (t.Is("UPDATE") || t.Is("DELETE") || t.Is("INSERT")) return prev.Is("ON") || prev.Is("FOR");
        if (t.Is("BEGIN") || t.Is("COMMIT") || t.Is("ROLLBACK")) return false;
        return false;
    }

    public static List<Stmt> Rewrite(string batch)
    {
        var list = new List<Stmt>();
        foreach (var toks in Split(Tokenize(batch)))
        {
            var st = new Stmt();
            var f = toks[0];
            // Every SET statement is dropped, so SET NOCOUNT ON or SET @x = 1 has no effect here.
            // SQL Server applies such session options and assigns such variables.
            if (f.Is("SET")) st.Kind = StmtKind.Ignore;
            else if (f.Is("BEGIN") && toks.Count > 1 && (toks[1].Is("TRAN") || toks[1].Is("TRANSACTION"))) st.Kind = StmtKind.Begin;
            else if (f.Is("COMMIT")) st.Kind = StmtKind.Commit;
            else if (f.Is("ROLLBACK")) st.Kind = StmtKind.Rollback;
            else if (f.Is("EXEC") || f.Is("EXECUTE")) ParseExec(toks, st);
            else
            {
                if (f.Is("INSERT"))
                {
                    st.Kind = StmtKind.Insert;
                    int i = toks[1].Is("INTO") ? 2 : 1;
                    var (schema, name, _) = QualifiedName(toks, i);
                    st.Schema = schema; st.Table = name;
                }
                st.Sql = new Rw(st).Range(toks, 0, toks.Count);
            }
            list.Add(st);
        }
        return list;
    }

    /// <summary>Reads a.b.c (words or bracketed names) at i; returns schema (default dbo), name, next index.</summary>
    public static (string Schema, string Name, int Next) QualifiedName(List<Tok> t, int i)
    {
        var parts = new List<string>();
        while (i < t.Count && (t[i].K is TK.Word or TK.Ident))
        {
            parts.Add(t[i].V); i++;
            if (i < t.Count && t[i].K == TK.Dot) i++; else break;
        }
        return (parts.Count > 1 ? parts[^2] : "dbo", parts.Count > 0 ? parts[^1] : "", i);
    }

    public static (string Schema, string Name) ProcName(string name)
    {
        var (s, n, _) = QualifiedName(Tokenize(name), 0);
        return (s, n);
    }

    /// <summary>EXEC [@ret =] proc [@name =] expr [OUTPUT], ...</summary>
    static void ParseExec(List<Tok> t, Stmt st)
    {
        st.Kind = StmtKind.Exec;
        int i = 1;
        if (t.Count > i + 1 && t[i].K == TK.Param && t[i + 1].V == "=") { st.ReturnVar = t[i].V; i += 2; }
        var (schema, name, next) = QualifiedName(t, i);
        st.Schema = schema; st.Table = name; i = next;
        var rw = new Rw(st);
        while (i < t.Count)
        {
            string argName = null;
            if (t[i].K == TK.Param && i + 1 < t.Count && t[i + 1].V == "=") { argName = t[i].V[1..]; i += 2; }
            int end = i, depth = 0;
            while (end < t.Count && !(depth == 0 && t[end].K == TK.Comma))
            {
                if (t[end].K == TK.LP) depth++; else if (t[end].K == TK.RP) depth--;
                end++;
            }
            int exprEnd = end;
            bool output = exprEnd > i && (t[exprEnd - 1].Is("OUTPUT") || t[exprEnd - 1].Is("OUT"));
            if (output) exprEnd--;
            string outVar = output && t[i].K == TK.Param ? t[i].V : null;
            st.Args.Add((argName, rw.Range(t, i, exprEnd), outVar));
            i = end + 1;
        }
    }

    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "NULL", "IS", "IN", "EXISTS", "AS", "ON", "JOIN", "LEFT", "RIGHT",
        "INNER", "OUTER", "FULL", "CROSS", "GROUP", "BY", "ORDER", "HAVING", "ASC", "DESC", "UNION", "ALL", "DISTINCT",
        "CASE", "WHEN", "THEN", "ELSE", "END", "INSERT", "INTO", "VALUES", "UPDATE", "SET", "DELETE", "BETWEEN", "LIKE",
        "ESCAPE", "OVER", "PARTITION", "EXCEPT", "INTERSECT", "DEFAULT", "TRUE", "FALSE", "ANY", "SOME", "LATERAL",
        "WITH", "TIES", "OFFSET", "FETCH", "NEXT", "ROWS", "ONLY",
    };

    /// <summary>Rewrites token ranges of one statement, collecting its parameters.</summary>
    sealed class Rw(Stmt st)
    {
        string P(string name)
        {
            int i = st.Params.FindIndex(p => p.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (i < 0) { st.Params.Add(name); i = st.Params.Count - 1; }
            return "$" + (i + 1);
        }

        static int Match(List<Tok> t, int i)  // index of the ')' matching '(' at i
        {
            for (int d = 0; i < t.Count; i++)
            {
                if (t[i].K == TK.LP) d++;
                else if (t[i].K == TK.RP && --d == 0) return i;
            }
            throw new FormatException("unbalanced parentheses");
        }

        static List<(int, int)> Args(List<Tok> t, int from, int to)
        {
            var res = new List<(int, int)>();
            int st = from;
            for (int i = from, d = 0; i < to; i++)
            {
                if (t[i].K == TK.LP) d++;
                else if (t[i].K == TK.RP) d--;
                else if (t[i].K == TK.Comma && d == 0) { res.Add((st, i)); st = i + 1; }
            }
            if (to > from) res.Add((st, to));
            return res;
        }

        public string Range(List<Tok> t, int from, int to)
        {
            var sb = new StringBuilder();
            string limit = null;
            bool order = false, directed = false;   // in ORDER BY; the item has ASC/DESC (nulls sort low, as in T-SQL)
            for (int i = from; i < to; i++)
            {
                var k = t[i];
                void Out(string s) { if (sb.Length > 0 && s != "," && s != ")" && s != "." && sb[^1] != '(' && sb[^1] != '.') sb.Append(' '); sb.Append(s); }
                switch (k.K)
                {
                    case TK.Ident: Out(Quote(k.V)); break;
                    case TK.Str: Out("'" + k.V.Replace("'", "''") + "'"); break;
                    case TK.Comma when order: if (!directed) sb.Append(" NULLS FIRST"); directed = false; Out(k.V); break;
                    case TK.Num: case TK.Comma: case TK.Dot: case TK.Semi: Out(k.V); break;
                    case TK.Op: Out(k.V == "!=" ? "<>" : k.V); break;
                    case TK.Param: Out(P(k.V)); break;
                    case TK.RP: Out(")"); break;
                    case TK.LP:
                    {
                        int m = Match(t, i);
                        Out("(" + Range(t, i + 1, m) + ")");
                        i = m;
                        break;
                    }
                    // Inside this case LIKE becomes ILIKE, which is case-insensitive like SQL
                    // Server's default collations. PostgreSQL patterns know only % and _, though,
                    // so a T-SQL character class such as [0-9] is matched as literal text.
                    case TK.Word:
                        if (i + 1 < to && t[i + 1].K == TK.LP && !Keywords.Contains(k.V))
                        {
                            int m = Match(t, i + 1);
                            if (k.Is("DATALENGTH") && m + 2 < to && t[m + 1].V == "/" && t[m + 2].V == "2")
                            {   // DATALENGTH(nvarchar) / 2 is the length in characters
                                Out("length(" + Range(t, i + 2, m) + ")");
                                i = m + 2;
                                break;
                            }
                            Out(Call(k.V, t, i + 2, m, i > from && t[i - 1].K == TK.Dot));
                            i = m;
                        }
                        else if (k.Is("SELECT"))
                        {
                            Out("SELECT");
                            if (i + 1 < to && t[i + 1].Is("DISTINCT")) { Out("DISTINCT"); i++; }
                            if (i + 1 < to && t[i + 1].Is("TOP"))
                            {
                                i += 2;
                                if (t[i].K == TK.LP) { int m = Match(t, i); limit = Range(t, i + 1, m); i = m; }
                                else limit = t[i].K == TK.Param ? P(t[i].V) : t[i].V;
                                if (i + 1 < to && t[i + 1].Is("PERCENT")) throw new NotSupportedException("TOP PERCENT");
                            }
                        }
                        else if ((k.Is("CROSS") || k.Is("OUTER")) && i + 1 < to && t[i + 1].Is("APPLY"))
                        {
                            bool outer = k.Is("OUTER");
                            Out(outer ? "LEFT JOIN LATERAL" : "CROSS JOIN LATERAL");
                            i += 2;
                            int end = t[i].K == TK.LP ? Match(t, i) + 1 : i + 1;
                            if (t[i].K != TK.LP) { var (_, _, nx) = QualifiedName(t, i); end = nx; if (end < to && t[end].K == TK.LP) end = Match(t, end) + 1; }
                            if (end < to && t[end].Is("AS")) end++;
                            if (end < to && (t[end].K == TK.Ident || (t[end].K == TK.Word && !Keywords.Contains(t[end].V)))) end++;
                            Out(Range(t, i, end));
                            if (outer) Out("ON TRUE");
                            i = end - 1;
                        }
                        else if (k.Is("BY") && i > from && t[i - 1].Is("ORDER")) { Out("BY"); order = true; }
                        else if (order && (k.Is("ASC") || k.Is("DESC"))) { Out(k.Is("ASC") ? "ASC NULLS FIRST" : "DESC NULLS LAST"); directed = true; }
                        else if (k.Is("LIKE")) Out("ILIKE");
                        else if (k.V == "@@ROWCOUNT" || k.V == "@@IDENTITY") Out(P(k.V));
                        else if (k.Is("CURRENT_TIMESTAMP")) Out("date_trunc('second', LOCALTIMESTAMP)");
                        else if (Keywords.Contains(k.V)) Out(k.V.ToUpperInvariant());
                        else Out(Quote(k.V));   // a bare name keeps its case, like a bracketed one
                        break;
                }
            }
            if (order && !directed) sb.Append(" NULLS FIRST");
            if (limit != null) sb.Append(" LIMIT ").Append(limit);
            return sb.ToString();
        }

        static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        /// <summary>A function call name(args) with args at [from, to).</summary>
        string Call(string name, List<Tok> t, int from, int to, bool qualified)
        {
            var a = Args(t, from, to);
            string A(int n) => Range(t, a[n].Item1, a[n].Item2);
            string All() => string.Join(", ", a.Select((_, n) => A(n)));
            string Unit(int n) => t[a[n].Item1].V.ToLowerInvariant();
            if (qualified) return Quote(name) + "(" + All() + ")";
            switch (name.ToUpperInvariant())
            {
                case "CONVERT": return "CAST(" + A(1) + " AS " + PgType(t, a[0].Item1, a[0].Item2) + ")";
                case "CAST":
                {
                    int asAt = Enumerable.Range(from, to - from).Last(i => t[i].Is("AS"));
                    return "CAST(" + Range(t, from, asAt) + " AS " + PgType(t, asAt + 1, to) + ")";
                }
                case "ISNULL": case "COALESCE": return (a.Count == 2 ? "tsql_coalesce(" : "COALESCE(") + All() + ")";
                case "LEN": return "length(rtrim(" + A(0) + "))";
                // DATALENGTH on its own becomes length, a count of characters for text. SQL Server
                // counts bytes, two per character for nvarchar. Only the DATALENGTH(x) / 2 form
                // handled at the call site gives the same number in both.
                case "DATALENGTH": return "length(" + A(0) + ")";
                case "UNICODE": case "ASCII": return "ascii(" + A(0) + ")";
                case "NCHAR": case "CHAR": return "chr(" + A(0) + ")";
                case "CHARINDEX": return "charindex(" + All() + ")";
                // All three are cut to whole seconds. SQL Server's GETDATE and CURRENT_TIMESTAMP
                // keep fractions of a second, and SYSDATETIME keeps up to 100 nanoseconds.
                case "GETDATE": case "SYSDATETIME": case "CURRENT_TIMESTAMP": return "date_trunc('second', LOCALTIMESTAMP)";
                case "GETUTCDATE": case "SYSUTCDATETIME": return "(now() AT TIME ZONE 'UTC')";
                // IDENT_CURRENT's table argument is ignored, and both names give the one
                // @@IDENTITY value bound for the statement. SQL Server's IDENT_CURRENT('t') is the
                // last identity made for table t in any session.
                case "SCOPE_IDENTITY": case "IDENT_CURRENT": return P("@@IDENTITY");
                case "NEWID": return "gen_random_uuid()";
                case "COUNT": return "CAST(count(" + All() + ") AS int)";
                case "COUNT_BIG": return "count(" + All() + ")";
                case "SUM": case "AVG": return "tsql_" + name.ToLowerInvariant() + "(" + All() + ")";
                case "SPACE": return "repeat(' ', " + A(0) + ")";
                case "REPLICATE": return "repeat(" + All() + ")";
                case "CEILING": return "ceil(" + All() + ")";
                case "SQUARE": return "power(" + A(0) + ", 2)";
                // Weekday is DOW + 1, so Sunday gives 1 and Saturday 7. This matches SQL Server
                // only under its us_english default of DATEFIRST 7, because SET DATEFIRST is never
                // applied here.
                case "DATEPART":
                    return Unit(0) switch
                    {
                        "weekday" or "dw" => "CAST(EXTRACT(DOW FROM " + A(1) + ") AS int) + 1",
                        "millisecond" or "ms" => "(CAST(floor(EXTRACT(MILLISECONDS FROM " + A(1) + ")) AS int) % 1000)",
                        var u => "CAST(EXTRACT(" + DatePart(u) + " FROM " + A(1) + ") AS int)",
                    };
                case "DATEADD":
                    return Unit(0) is "millisecond" or "ms"
                        ? "(" + A(2) + " + (" + A(1) + ") * INTERVAL '1 millisecond')"
                        : "(" + A(2) + " + (" + A(1) + ") * INTERVAL '1 " + DatePart(Unit(0)) + "')";
                // For units other than day, month and year, this counts whole elapsed units,
                // rounded down. SQL Server counts unit boundaries crossed, so from 10:59 to 11:01
                // this gives 0 hours where SQL Server gives 1.
                case "DATEDIFF":
                {
                    string x = A(1), y = A(2);
                    return Unit(0) switch
                    {
                        "day" or "dd" or "d" => "(CAST(" + y + " AS date) - CAST(" + x + " AS date))",
                        "year" or "yy" or "yyyy" => "CAST(EXTRACT(YEAR FROM " + y + ") - EXTRACT(YEAR FROM " + x + ") AS int)",
                        "month" or "mm" or "m" => "CAST((EXTRACT(YEAR FROM " + y + ") - EXTRACT(YEAR FROM " + x + ")) * 12 + EXTRACT(MONTH FROM " + y + ") - EXTRACT(MONTH FROM " + x + ") AS int)",
                        var u => "CAST(floor(EXTRACT(EPOCH FROM (" + y + ") - (" + x + ")) / " + (u switch { "hour" or "hh" => 3600, "minute" or "mi" or "n" => 60, "millisecond" or "ms" => 0.001, _ => 1 }).ToString(System.Globalization.CultureInfo.InvariantCulture) + ") AS int)",
                    };
                }
                default: return name + "(" + All() + ")";
            }
        }

        static string DatePart(string u) => u switch
        {
            "year" or "yy" or "yyyy" => "year",
            "quarter" or "qq" or "q" => "quarter",
            "month" or "mm" or "m" => "month",
            "dayofyear" or "dy" or "y" => "doy",
            "day" or "dd" or "d" => "day",
            "week" or "wk" or "ww" => "week",
            "hour" or "hh" => "hour",
            "minute" or "mi" or "n" => "minute",
            "second" or "ss" or "s" => "second",
            _ => throw new NotSupportedException("date part " + u),
        };

        /// <summary>T-SQL type name (with size) to a PostgreSQL type.</summary>
        static string PgType(List<Tok> t, int from, int to)
        {
            string n = t[from].V.ToLowerInvariant();
            var size = to - from > 2 ? t.Skip(from + 2).Take(to - from - 3).Where(x => x.K != TK.Comma).Select(x => x.V).ToList() : [];
            bool max = size.Count > 0 && size[0].Equals("MAX", StringComparison.OrdinalIgnoreCase);
            // A varchar or nvarchar without a length becomes unbounded text, whereas SQL Server's
            // CAST and CONVERT give it 30 characters and cut longer values. CAST(x AS varchar) of
            // a 40-character string keeps all 40 here. A tinyint becomes smallint, so values below
            // 0 or above 255 pass here where SQL Server rejects them.
            return n switch
            {
                "int" => "int", "bigint" => "bigint", "smallint" or "tinyint" => "smallint", "bit" => "boolean",
                "decimal" or "numeric" => size.Count > 0 ? $"numeric({string.Join(",", size)})" : "numeric(18,0)",
                "money" or "smallmoney" => "numeric(19,4)",
                "float" => "double precision", "real" => "real",
                "nvarchar" or "varchar" => size.Count == 0 || max ? "text" : $"varchar({size[0]})",
                "nchar" or "char" => size.Count == 0 ? "char(1)" : $"char({size[0]})",
                "ntext" or "text" or "sysname" or "xml" or "sql_variant" => "text",
                "datetime" or "datetime2" or "smalldatetime" => "timestamp", "date" => "date", "time" => "time",
                "datetimeoffset" => "timestamptz",
                "uniqueidentifier" => "uuid", "varbinary" or "binary" or "image" or "timestamp" or "rowversion" => "bytea",
                _ => throw new NotSupportedException("type " + n),
            };
        }
    }
}
