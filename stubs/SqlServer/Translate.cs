// Stand-in for Microsoft SQL Server, used only to run this project locally.
// Translates the T-SQL the project sends (and the DDL of db/schema.sql) into SQLite SQL,
// with a small tokenizer, and implements the T-SQL functions SQLite lacks.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Lexes T-SQL into tokens, splits a batch into statements, and rewrites each statement as SQLite
/// SQL. TsqlFuncs registers on each connection the functions that the rewritten SQL calls. Many
/// statements that SQL Server acts on are accepted here but do nothing, or do less than SQL Server.
/// </summary>
enum TK { Word, Str, Num, Param, Sys, Op, LP, RP, Comma, Dot, Semi, Blob }

sealed class Tok
{
    public TK K; public string T; public string Pre; public bool Quoted;
    public Tok(TK k, string t, string pre = " ", bool quoted = false) { K = k; T = t; Pre = pre; Quoted = quoted; }
    public bool Is(string w) => K == TK.Word && !Quoted && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string o) => K == TK.Op && T == o;
    public string Sql => K switch
    {
        TK.Str => "'" + T.Replace("'", "''") + "'",
        TK.Word when Quoted => "\"" + T.Replace("\"", "\"\"") + "\"",
        TK.Blob => "X'" + T + "'",
        _ => T
    };
}

/// <summary>One translated statement: what it is, the SQLite text, and what the result columns are.</summary>
sealed class Stmt
{
    public string Kind = "";          // SELECT INSERT UPDATE DELETE DDL NOOP BEGIN COMMIT ROLLBACK USE NOCOUNT_ON NOCOUNT_OFF
    public string Sql = "";
    public string Arg = "";           // USE: database name
    public List<string> Names;        // result column names when known ("" = unnamed expression)
    public List<string> Hints;        // per column: "bigint", "int", "numeric", or null
}

static class Tsql
{
    // ---------------------------------------------------------------- tokenizer
    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>(); int i = 0; var pre = new StringBuilder();
        char At(int k) => k < s.Length ? s[k] : '\0';
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { pre.Append(c); i++; continue; }
            if (c == '-' && At(i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; pre.Append(' '); continue; }
            if (c == '/' && At(i + 1) == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? s.Length : e + 2; pre.Append(' '); continue; }
            string p = pre.Length == 0 ? "" : pre.ToString(); pre.Clear();
            if ((c == 'N' || c == 'n') && At(i + 1) == '\'') { i++; c = '\''; }
            if (c == '\'' || c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : c; var sb = new StringBuilder(); i++;
                while (i < s.Length)
                {
                    if (s[i] == close) { if (At(i + 1) == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                r.Add(c == '\'' ? new Tok(TK.Str, sb.ToString(), p) : new Tok(TK.Word, sb.ToString(), p, true));
            }
            else if (c == '@')
            {
                int st = i; i += At(i + 1) == '@' ? 2 : 1;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$' || s[i] == '#' || s[i] == '@')) i++;
                string name = s[st..i];
                r.Add(name.StartsWith("@@") ? new Tok(TK.Sys, name.ToUpperInvariant(), p) : new Tok(TK.Param, name.ToLowerInvariant(), p));
            }
            else if (c == '0' && (At(i + 1) == 'x' || At(i + 1) == 'X'))
            {
                int st = i + 2; i = st; while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
                string hex = s[st..i]; if (hex.Length % 2 == 1) hex = "0" + hex;
                r.Add(new Tok(TK.Blob, hex, p));
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(i + 1))))
            {
                int st = i; while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if ((At(i) == 'e' || At(i) == 'E') && (char.IsDigit(At(i + 1)) || ((At(i + 1) == '-' || At(i + 1) == '+') && char.IsDigit(At(i + 2)))))
                { i += 2; while (i < s.Length && char.IsDigit(s[i])) i++; }
                r.Add(new Tok(TK.Num, s[st..i], p));
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                int st = i; while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$' || s[i] == '#')) i++;
                r.Add(new Tok(TK.Word, s[st..i], p));
            }
            else
            {
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                if (two is "<>" or "!=" or "<=" or ">=" or "!<" or "!>" or "||") { r.Add(new Tok(TK.Op, two == "!<" ? ">=" : two == "!>" ? "<=" : two, p)); i += 2; continue; }
                i++;
                r.Add(c switch
                {
                    '(' => new Tok(TK.LP, "(", p), ')' => new Tok(TK.RP, ")", p), ',' => new Tok(TK.Comma, ",", p),
                    '.' => new Tok(TK.Dot, ".", p), ';' => new Tok(TK.Semi, ";", p), _ => new Tok(TK.Op, c.ToString(), p)
                });
            }
        }
        return r;
    }

    public static string Join(IEnumerable<Tok> toks)
    {
        var sb = new StringBuilder(); bool first = true;
        foreach (var t in toks)
        {
            if (!first && (t.Pre.Length > 0 || NeedSpace(sb, t))) sb.Append(' ');
            sb.Append(t.Sql); first = false;
        }
        return sb.ToString();
    }
    static bool NeedSpace(StringBuilder sb, Tok t)
    {
        if (sb.Length == 0) return false;
        char a = sb[^1], b = t.Sql[0];
        bool wa = char.IsLetterOrDigit(a) || a == '_' || a == '\'' || a == '"', wb = char.IsLetterOrDigit(b) || b == '_' || b == '@' || b == '\'' || b == '"';
        return wa && wb;
    }

    public static int Match(List<Tok> t, int lp)
    {
        int d = 0;
        for (int i = lp; i < t.Count; i++) { if (t[i].K == TK.LP) d++; else if (t[i].K == TK.RP && --d == 0) return i; }
        throw new TsqlException("Incorrect syntax: missing ')'.");
    }
    static int MatchBack(List<Tok> t, int rp)
    {
        int d = 0;
        for (int i = rp; i >= 0; i--) { if (t[i].K == TK.RP) d++; else if (t[i].K == TK.LP && --d == 0) return i; }
        return -1;
    }

    // ------------------------------------------------------- statement splitting
    static readonly HashSet<string> StartWords = new(StringComparer.OrdinalIgnoreCase)
    { "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "DECLARE", "USE", "TRUNCATE", "COMMIT", "ROLLBACK", "PRINT", "EXEC", "EXECUTE", "BEGIN", "SELECT", "SET", "WITH", "IF", "SAVE" };

    public static List<List<Tok>> Split(List<Tok> toks)
    {
        var res = new List<List<Tok>>(); var cur = new List<Tok>(); int depth = 0;
        void Flush() { if (cur.Count > 0) res.Add(cur); cur = new List<Tok>(); }
        for (int i = 0; i < toks.Count; i++)
        {
            var t = toks[i];
            if (t.K == TK.Semi && depth == 0) { Flush(); continue; }
            if (t.K == TK.LP) depth++; else if (t.K == TK.RP) depth--;
            if (depth == 0 && cur.Count > 0 && t.K == TK.Word && !t.Quoted && StartWords.Contains(t.T) && StartsNew(cur, t, toks, i)) Flush();
            cur.Add(t);
        }
        Flush();
        return res;
    }
    static bool StartsNew(List<Tok> cur, Tok t, List<Tok> toks, int i)
    {
        var first = cur[0]; var prev = cur[^1];
        if (first.Is("CREATE") || first.Is("ALTER")) return !(t.Is("SELECT") || t.Is("UPDATE") || t.Is("DELETE") || t.Is("SET") || t.Is("WITH") || t.Is("INSERT"));
        if (prev.Is("ON") || prev.Is("FOR") || prev.Is("OF")) return false;   // ON DELETE, FOR UPDATE
        if (t.Is("SELECT")) return !(prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || first.Is("INSERT") && !cur.Any(x => x.Is("VALUES") || x.Is("SELECT")) || first.Is("WITH"));
        if (t.Is("SET")) return !first.Is("UPDATE");
        if (t.Is("WITH")) return !(i + 1 < toks.Count && toks[i + 1].K == TK.LP);                // table hint WITH (NOLOCK)
        if (t.Is("UPDATE") || t.Is("DELETE") || t.Is("INSERT")) return !first.Is("WITH") || cur.Any(x => x.Is("SELECT"));
        return true;
    }

    // ------------------------------------------------------------- translation
    public sealed class Ctx
    {
        public Func<string, object> Param = _ => null;            // bound parameter value (lower-case name with @)
        public Func<string, Dictionary<string, string>> Columns = _ => null; // table -> column -> declared type
        public string Db = "";
    }

    public static Stmt Translate(List<Tok> src, Ctx ctx)
    {
        var t = StripNames(src);
        var st = new Stmt();
        if (t.Count == 0) { st.Kind = "NOOP"; return st; }
        var f = t[0];
        string w1 = f.K == TK.Word && !f.Quoted ? f.T.ToUpperInvariant() : "";
        string w2 = t.Count > 1 && t[1].K == TK.Word ? t[1].T.ToUpperInvariant() : "";
        switch (w1)
        {
            case "SET":
                // Only NOCOUNT is honoured. Other SET options, such as DATEFIRST, XACT_ABORT or
                // LANGUAGE, become no-ops, so the functions keep their fixed us_english behaviour.
                st.Kind = w2 == "NOCOUNT" ? (t.Count > 2 && t[2].Is("ON") ? "NOCOUNT_ON" : "NOCOUNT_OFF") : "NOOP";
                return st;
            case "PRINT": st.Kind = "NOOP"; return st;
            case "USE": st.Kind = "USE"; st.Arg = t[1].T; return st;
            case "BEGIN":
                // A lone BEGIN is taken as BEGIN TRANSACTION. In T-SQL it would open a statement
                // block.
                if (w2 is "TRAN" or "TRANSACTION" || t.Count == 1) { st.Kind = "BEGIN"; return st; }
                break;
            case "COMMIT": st.Kind = "COMMIT"; return st;
            case "ROLLBACK": st.Kind = "ROLLBACK"; return st;
            // SAVE TRANSACTION creates no savepoint. A later ROLLBACK, with or without a savepoint
            // name, is returned as a plain ROLLBACK.
            case "SAVE": st.Kind = "NOOP"; return st;
            case "EXEC": case "EXECUTE":
                if (w2 == "SP_RESET_CONNECTION") { st.Kind = "NOOP"; return st; }
                break;
            case "CREATE":
                // CREATE DATABASE and CREATE SCHEMA do nothing here, and neither does DROP
                // DATABASE below.
                if (w2 == "DATABASE" || w2 == "SCHEMA") { st.Kind = "NOOP"; return st; }
                if (w2 == "TABLE") { st.Kind = "DDL"; st.Sql = CreateTable(t, ctx); return st; }
                if (t.Any(x => x.Is("INDEX"))) { st.Kind = "DDL"; st.Sql = CreateIndex(t); return st; }
                if (w2 == "VIEW") { int a = t.FindIndex(x => x.Is("AS")); st.Kind = "DDL"; st.Sql = "CREATE VIEW " + t[2].Sql + " AS " + Join(Expr(t.Skip(a + 1).ToList(), ctx)); return st; }
                break;
            case "DROP":
                if (w2 is "TABLE" or "VIEW" or "INDEX") { st.Kind = "DDL"; st.Sql = DropStmt(t); return st; }
                if (w2 == "DATABASE") { st.Kind = "NOOP"; return st; }
                break;
            case "ALTER":
                if (w2 == "TABLE") { st.Kind = "DDL"; st.Sql = AlterTable(t, ctx); if (st.Sql == "") st.Kind = "NOOP"; return st; }
                break;
            case "TRUNCATE":
                // TRUNCATE becomes a DELETE of all rows. The identity counter is not reseeded as
                // SQL Server's TRUNCATE TABLE does, so new rows keep counting up.
                st.Kind = "DELETE"; st.Sql = "DELETE FROM " + Join(t.Skip(2)); return st;
            case "SELECT": case "INSERT": case "UPDATE": case "DELETE": case "WITH":
                st.Kind = w1 == "WITH" ? "SELECT" : w1;
                if (st.Kind == "SELECT") (st.Names, st.Hints) = SelectItems(t);
                st.Sql = Join(Expr(t, ctx));
                return st;
        }
        throw new TsqlException("The SQL Server stand-in does not support this statement: " + Join(src.Take(8)) + " ...");
    }

    /// <summary>Drops dbo. / database.dbo. prefixes and table hints; N'..' and [..] are already plain tokens.</summary>
    static List<Tok> StripNames(List<Tok> src)
    {
        var t = new List<Tok>(src.Count);
        for (int i = 0; i < src.Count; i++)
        {
            var x = src[i];
            // db.dbo.name, db..name, dbo.name  -> name
            if (x.K == TK.Word && i + 2 < src.Count && src[i + 1].K == TK.Dot && src[i + 2].K == TK.Dot) { i += 2; continue; }
            if (x.K == TK.Word && i + 3 < src.Count && src[i + 1].K == TK.Dot && src[i + 2].K == TK.Word && src[i + 2].T.Equals("dbo", StringComparison.OrdinalIgnoreCase) && src[i + 3].K == TK.Dot) { i += 3; continue; }
            if (x.K == TK.Word && x.T.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < src.Count && src[i + 1].K == TK.Dot) { i += 1; continue; }
            // WITH (NOLOCK) and the like
            if (x.Is("WITH") && i + 2 < src.Count && src[i + 1].K == TK.LP && src[i + 2].K == TK.Word &&
                src[i + 2].T.ToUpperInvariant() is "NOLOCK" or "ROWLOCK" or "UPDLOCK" or "READUNCOMMITTED" or "HOLDLOCK" or "TABLOCK" or "READPAST" or "XLOCK" or "PAGLOCK" or "TABLOCKX")
            { i = Match(src, i + 1); continue; }
            if (x.Is("NOLOCK") && t.Count > 0 && t[^1].K == TK.LP && i + 1 < src.Count && src[i + 1].K == TK.RP) { t.RemoveAt(t.Count - 1); i++; continue; }
            t.Add(new Tok(x.K, x.T, x.Pre, x.Quoted));
        }
        return t;
    }

    /// <summary>Result column names and type hints of a top-level SELECT, or nulls when it selects *.</summary>
    static (List<string>, List<string>) SelectItems(List<Tok> t)
    {
        int s = t.FindIndex(x => x.Is("SELECT")); if (s < 0) return (null, null);
        if (t.Take(s).Any(x => x.K == TK.LP)) return (null, null);   // WITH cte (...)
        int i = s + 1;
        if (i < t.Count && (t[i].Is("DISTINCT") || t[i].Is("ALL"))) i++;
        if (i < t.Count && t[i].Is("TOP")) { i++; if (t[i].K == TK.LP) i = Match(t, i) + 1; else i++; if (i < t.Count && t[i].Is("PERCENT")) i++; if (i + 1 < t.Count && t[i].Is("WITH") && t[i + 1].Is("TIES")) i += 2; }
        var items = new List<List<Tok>>(); var cur = new List<Tok>(); int d = 0;
        for (; i < t.Count; i++)
        {
            var x = t[i];
            if (d == 0 && (x.Is("FROM") || x.Is("WHERE") || x.Is("ORDER") || x.Is("GROUP") || x.Is("UNION") || x.Is("HAVING") || x.Is("INTO") || x.Is("EXCEPT") || x.Is("INTERSECT"))) break;
            if (x.K == TK.LP) d++; else if (x.K == TK.RP) d--;
            if (d == 0 && x.K == TK.Comma) { items.Add(cur); cur = new List<Tok>(); continue; }
            cur.Add(x);
        }
        items.Add(cur);
        var names = new List<string>(); var hints = new List<string>();
        foreach (var it in items)
        {
            if (it.Count == 0) return (null, null);
            if (it[^1].IsOp("*")) return (null, null);
            string name; List<Tok> expr = it;
            if (it.Count >= 3 && it[^2].Is("AS")) { name = it[^1].T; expr = it.Take(it.Count - 2).ToList(); }
            else if (it.Count >= 3 && it[1].IsOp("=") && (it[0].K == TK.Word || it[0].K == TK.Str)) return (null, null);
            else if (it.Count == 1 && it[0].K == TK.Word) name = it[0].T;
            else if (it.Count == 3 && it[0].K == TK.Word && it[1].K == TK.Dot && it[2].K == TK.Word) name = it[2].T;
            else if (it.Count >= 2 && (it[^1].K == TK.Word || it[^1].K == TK.Str) && !it[^1].Is("END") && it[^2].K is TK.RP or TK.Word or TK.Str or TK.Num or TK.Param && !it[^2].Is("ELSE") && !it[^2].Is("THEN"))
            { name = it[^1].T; expr = it.Take(it.Count - 1).ToList(); }
            else name = "";
            names.Add(name);
            string fn = expr.Count > 0 ? expr[0].T.ToUpperInvariant() : "";
            hints.Add(fn switch { "ROW_NUMBER" or "RANK" or "DENSE_RANK" or "COUNT_BIG" => "bigint", "COUNT" => "int", "SCOPE_IDENTITY" or "@@IDENTITY" => "numeric", _ => null });
        }
        return (names, hints);
    }

    // --------------------------------------------------------- expression text
    static readonly Dictionary<string, string> Renames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ISNULL"] = "IFNULL", ["LEN"] = "tsql_len", ["DATALENGTH"] = "tsql_datalength", ["LEFT"] = "tsql_left", ["RIGHT"] = "tsql_right",
        ["CHARINDEX"] = "tsql_charindex", ["YEAR"] = "tsql_year", ["MONTH"] = "tsql_month", ["DAY"] = "tsql_day", ["NEWID"] = "tsql_newid",
        ["REPLICATE"] = "tsql_replicate", ["SPACE"] = "tsql_space", ["ISNUMERIC"] = "tsql_isnumeric", ["SUBSTRING"] = "substr",
        ["CEILING"] = "tsql_ceiling", ["FLOOR"] = "tsql_floor", ["STR"] = "tsql_str", ["COUNT_BIG"] = "COUNT", ["SQUARE"] = "tsql_square",
    };
    static readonly HashSet<string> DatePartFns = new(StringComparer.OrdinalIgnoreCase) { "DATEADD", "DATEDIFF", "DATEPART", "DATENAME" };
    const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

    /// <summary>Translates the expressions of a DML statement in place: functions, TOP, + concatenation.</summary>
    static List<Tok> Expr(List<Tok> t, Ctx ctx)
    {
        t = new List<Tok>(t);
        var tables = Tables(t, ctx);
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i];
            bool call = x.K == TK.Word && !x.Quoted && i + 1 < t.Count && t[i + 1].K == TK.LP;
            if (x.K == TK.Sys)
            {
                string rep = x.T switch
                {
                    "@@IDENTITY" => "last_insert_rowid()", "@@ROWCOUNT" => "changes()", "@@SPID" => "51", "@@TRANCOUNT" => "0",
                    "@@VERSION" => "'Microsoft SQL Server 2019 - stand-in on SQLite'", "@@SERVERNAME" => "'localhost'", _ => null
                };
                if (rep == null) throw new TsqlException($"Must declare the scalar variable \"{x.T}\".");
                t[i] = new Tok(TK.Word, rep, x.Pre);
            }
            else if (x.Is("CURRENT_TIMESTAMP")) t[i] = new Tok(TK.Word, Now, x.Pre);
            else if (call && x.T.ToUpperInvariant() is "GETDATE" or "SYSDATETIME" or "GETUTCDATE" or "SYSUTCDATETIME")
            {
                string v = x.T.ToUpperInvariant().Contains("UTC") ? Now.Replace(",'localtime'", "") : Now;
                t.RemoveRange(i, Match(t, i + 1) - i + 1); t.Insert(i, new Tok(TK.Word, v, x.Pre));
            }
            else if (call && x.T.ToUpperInvariant() is "SCOPE_IDENTITY" or "IDENT_CURRENT")
            { t.RemoveRange(i, Match(t, i + 1) - i + 1); t.Insert(i, new Tok(TK.Word, "last_insert_rowid()", x.Pre)); }
            else if (call && x.Is("DB_NAME")) { t.RemoveRange(i, Match(t, i + 1) - i + 1); t.Insert(i, new Tok(TK.Str, ctx.Db, x.Pre)); }
            else if (call && (x.Is("CONVERT") || x.Is("TRY_CONVERT")))
            {
                int j = Match(t, i + 1), k = TopComma(t, i + 2, j);
                if (k < 0) throw new TsqlException("CONVERT needs a type and a value.");
                string type = TypeText(t.GetRange(i + 2, k - i - 2));
                t.RemoveRange(i + 2, k - i - 2); t.Insert(i + 2, new Tok(TK.Str, type, ""));
                t[i] = new Tok(TK.Word, x.Is("CONVERT") ? "tsql_convert" : "tsql_try_convert", x.Pre);
            }
            else if (call && (x.Is("CAST") || x.Is("TRY_CAST")))
            {
                int j = Match(t, i + 1), a = -1, d = 0;
                for (int k = i + 2; k < j; k++) { if (t[k].K == TK.LP) d++; else if (t[k].K == TK.RP) d--; else if (d == 0 && t[k].Is("AS")) { a = k; break; } }
                if (a < 0) throw new TsqlException("CAST needs AS type.");
                string type = TypeText(t.GetRange(a + 1, j - a - 1));
                t.RemoveRange(a, j - a);
                t.Insert(i + 2, new Tok(TK.Str, type, "")); t.Insert(i + 3, new Tok(TK.Comma, ",", ""));
                t[i] = new Tok(TK.Word, x.Is("CAST") ? "tsql_convert" : "tsql_try_convert", x.Pre);
            }
            else if (call && DatePartFns.Contains(x.T))
            {
                if (t[i + 2].K == TK.Word) t[i + 2] = new Tok(TK.Str, t[i + 2].T.ToLowerInvariant(), t[i + 2].Pre);
                t[i] = new Tok(TK.Word, "tsql_" + x.T.ToLowerInvariant(), x.Pre);
            }
            else if (call && Renames.TryGetValue(x.T, out var nn)) t[i] = new Tok(TK.Word, nn, x.Pre);
            else if (x.Is("TOP") && i > 0 && (t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT") || t[i - 1].Is("ALL"))) i = Top(t, i);
        }
        Concat(t, tables, ctx);
        return t;
    }

    static int TopComma(List<Tok> t, int from, int to)
    {
        int d = 0;
        for (int k = from; k < to; k++) { if (t[k].K == TK.LP) d++; else if (t[k].K == TK.RP) d--; else if (d == 0 && t[k].K == TK.Comma) return k; }
        return -1;
    }
    static string TypeText(List<Tok> t) => string.Concat(t.Select(x => x.K == TK.Comma ? "," : x.T)).Trim();

    /// <summary>SELECT [DISTINCT] TOP (n) ... -> SELECT ... LIMIT n at the end of that SELECT.</summary>
    static int Top(List<Tok> t, int i)
    {
        List<Tok> n; int end;
        if (t[i + 1].K == TK.LP) { end = Match(t, i + 1); n = t.GetRange(i + 2, end - i - 2); }
        else { end = i + 1; n = new List<Tok> { t[i + 1] }; }
        int cut = end - i + 1;
        if (end + 1 < t.Count && t[end + 1].Is("PERCENT")) throw new TsqlException("TOP ... PERCENT is not supported by the stand-in.");
        // WITH TIES is removed and only LIMIT n is kept, so rows that tie with the last one are
        // not added as SQL Server would add them.
        if (end + 2 < t.Count && t[end + 1].Is("WITH") && t[end + 2].Is("TIES")) cut += 2;
        t.RemoveRange(i, cut);
        int d = 0, k = i;
        for (; k < t.Count; k++)
        {
            if (t[k].K == TK.LP) d++;
            else if (t[k].K == TK.RP) { if (d == 0) break; d--; }
            else if (d == 0 && (t[k].Is("UNION") || t[k].Is("EXCEPT") || t[k].Is("INTERSECT") || t[k].K == TK.Semi)) break;
        }
        var lim = new List<Tok> { new Tok(TK.Word, "LIMIT") };
        n = n.Select(x => new Tok(x.K, x.T, x.Pre, x.Quoted)).ToList(); if (n.Count > 0) n[0].Pre = " ";
        lim.AddRange(n);
        t.InsertRange(k, lim);
        return i - 1;
    }

    /// <summary>Tables the statement names (FROM, JOIN, UPDATE, INTO), with their aliases.</summary>
    static Dictionary<string, Dictionary<string, string>> Tables(List<Tok> t, Ctx ctx)
    {
        var r = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < t.Count; i++)
        {
            if (!(t[i].Is("FROM") || t[i].Is("JOIN") || t[i].Is("UPDATE") || t[i].Is("INTO") || (t[i].K == TK.Comma && r.Count > 0))) continue;
            var n = t[i + 1]; if (n.K != TK.Word) continue;
            var cols = ctx.Columns(n.T); if (cols == null) continue;
            r[n.T] = cols;
            int a = i + 2; if (a < t.Count && t[a].Is("AS")) a++;
            if (a < t.Count && t[a].K == TK.Word && !IsKeyword(t[a].T)) r[t[a].T] = cols;
        }
        return r;
    }
    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    { "WHERE", "ORDER", "GROUP", "HAVING", "JOIN", "INNER", "LEFT", "RIGHT", "OUTER", "CROSS", "FULL", "ON", "SET", "VALUES", "SELECT", "UNION", "AND", "OR", "NOT", "AS", "LIMIT", "WITH", "FROM", "IS", "NULL", "LIKE", "IN", "BETWEEN", "CASE", "WHEN", "THEN", "ELSE", "END", "EXISTS", "DISTINCT", "OUTPUT", "DEFAULT", "BY", "ASC", "DESC", "INTO", "ESCAPE", "OVER", "PARTITION" };
    static bool IsKeyword(string w) => Keywords.Contains(w);

    enum Kd { Str, Num, Par, Unk }

    /// <summary>T-SQL '+' on strings -> '||'. Chains of a + b + c are decided together, from what each operand is:
    /// string literal, string-typed column (declared type), string function or CONVERT to a char type, parameter bound to a string.</summary>
    static void Concat(List<Tok> t, Dictionary<string, Dictionary<string, string>> tables, Ctx ctx)
    {
        var chain = new List<int>(); var kinds = new List<Kd>(); int lastEnd = -2;
        void Decide()
        {
            if (chain.Count == 0) return;
            // SQL Server: a numeric operand converts the strings to numbers; only all-string chains concatenate
            bool cat = !kinds.Contains(Kd.Num) && (kinds.Contains(Kd.Str) || kinds.Contains(Kd.Par));
            // Chains whose operands are all of unknown kind keep '+'. SQLite then adds them
            // numerically, where SQL Server would concatenate two strings.
            if (cat) foreach (var p in chain) t[p] = new Tok(TK.Op, "||", t[p].Pre);
            chain.Clear(); kinds.Clear();
        }
        for (int i = 1; i < t.Count - 1; i++)
        {
            if (!t[i].IsOp("+")) continue;
            int ls = OperandStartBack(t, i - 1); if (ls < 0) continue;          // unary +
            int re = OperandEndFwd(t, i + 1); if (re < 0) continue;
            if (chain.Count == 0 || lastEnd + 1 != i) { Decide(); kinds.Add(KindOf(t, ls, i - 1, tables, ctx)); }
            chain.Add(i); kinds.Add(KindOf(t, i + 1, re, tables, ctx)); lastEnd = re;
        }
        Decide();
    }
    static int OperandStartBack(List<Tok> t, int e)
    {
        var x = t[e];
        if (x.K is TK.Str or TK.Num or TK.Param or TK.Sys or TK.Blob) return e;
        if (x.K == TK.Word) { if (IsKeyword(x.T) && !x.Is("NULL") && !x.Is("END")) return -1; int s = e; while (s >= 2 && t[s - 1].K == TK.Dot && t[s - 2].K == TK.Word) s -= 2; return s; }
        if (x.K == TK.RP) { int s = MatchBack(t, e); if (s > 0 && t[s - 1].K == TK.Word && !IsKeyword(t[s - 1].T)) s--; return s; }
        return -1;
    }
    static int OperandEndFwd(List<Tok> t, int s)
    {
        if (s >= t.Count) return -1;
        var x = t[s];
        if (x.IsOp("-") || x.IsOp("+")) return OperandEndFwd(t, s + 1);
        if (x.K is TK.Str or TK.Num or TK.Param or TK.Sys or TK.Blob) return s;
        if (x.K == TK.LP) return Match(t, s);
        if (x.K == TK.Word)
        {
            if (x.Is("CASE")) { int d = 0; for (int k = s; k < t.Count; k++) { if (t[k].Is("CASE")) d++; else if (t[k].Is("END") && --d == 0) return k; } return -1; }
            int e = s; while (e + 2 < t.Count && t[e + 1].K == TK.Dot && t[e + 2].K == TK.Word) e += 2;
            if (e + 1 < t.Count && t[e + 1].K == TK.LP) e = Match(t, e + 1);
            return e;
        }
        return -1;
    }
    static readonly HashSet<string> StrFns = new(StringComparer.OrdinalIgnoreCase)
    { "tsql_left", "tsql_right", "substr", "UPPER", "LOWER", "LTRIM", "RTRIM", "TRIM", "REPLACE", "tsql_replicate", "tsql_space", "tsql_str", "tsql_newid", "tsql_datename", "FORMAT", "CONCAT", "QUOTENAME", "NCHAR", "CHAR" };
    static readonly HashSet<string> NumFns = new(StringComparer.OrdinalIgnoreCase)
    { "COUNT", "SUM", "AVG", "tsql_len", "tsql_datalength", "tsql_charindex", "tsql_year", "tsql_month", "tsql_day", "tsql_datediff", "tsql_datepart", "ROW_NUMBER", "ABS", "ROUND", "tsql_ceiling", "tsql_floor", "last_insert_rowid", "changes", "LENGTH", "tsql_isnumeric", "tsql_square", "RANK", "DENSE_RANK" };
    static Kd KindOf(List<Tok> t, int s, int e, Dictionary<string, Dictionary<string, string>> tables, Ctx ctx)
    {
        while (s < e && (t[s].IsOp("-") || t[s].IsOp("+"))) s++;
        var x = t[s];
        switch (x.K)
        {
            case TK.Str: return Kd.Str;
            case TK.Num: return Kd.Num;
            case TK.Param:
                var v = ctx.Param(x.T);
                return v is string ? Kd.Par : v == null || v is DBNull ? Kd.Unk : Kd.Num;
            case TK.LP:
                var inner = t.GetRange(s + 1, e - s - 1);
                if (inner.Any(q => q.IsOp("||"))) return Kd.Str;
                if (inner.Count > 0 && OperandEndFwd(inner, 0) == inner.Count - 1) return KindOf(inner, 0, inner.Count - 1, tables, ctx);
                return inner.Any(q => q.K == TK.Str) ? Kd.Str : Kd.Unk;
        }
        if (x.K != TK.Word) return Kd.Unk;
        if (x.Is("CASE")) return t.Skip(s).Take(e - s + 1).Any(q => q.K == TK.Str) ? Kd.Str : Kd.Unk;
        if (s + 1 <= e && t[s + 1].K == TK.LP)
        {
            if (x.T is "tsql_convert" or "tsql_try_convert") return IsTextType(t[s + 2].T) ? Kd.Str : Kd.Num;
            if (StrFns.Contains(x.T)) return Kd.Str;
            if (NumFns.Contains(x.T)) return Kd.Num;
            if (x.T.Equals("IFNULL", StringComparison.OrdinalIgnoreCase) || x.T.Equals("COALESCE", StringComparison.OrdinalIgnoreCase))
            { int k = TopComma(t, s + 2, e); return KindOf(t, s + 2, (k < 0 ? e : k) - 1, tables, ctx); }
            return Kd.Unk;
        }
        string col = t[e].T; string decl = null;
        if (e >= s + 2 && tables.TryGetValue(t[e - 2].T, out var one)) one.TryGetValue(col, out decl);
        else foreach (var tb in tables.Values) if (tb.TryGetValue(col, out decl)) break;
        if (decl == null) return Kd.Unk;
        return IsTextType(decl) ? Kd.Str : Kd.Num;
    }
    public static bool IsTextType(string decl)
    {
        var d = decl.ToLowerInvariant();
        return d.Contains("char") || d.Contains("text") || d.Contains("xml") || d.Contains("sysname") || d.Contains("uniqueidentifier");
    }

    // --------------------------------------------------------------------- DDL
    static readonly HashSet<string> ColStop = new(StringComparer.OrdinalIgnoreCase)
    { "NOT", "NULL", "PRIMARY", "UNIQUE", "CONSTRAINT", "CHECK", "REFERENCES", "COLLATE", "IDENTITY", "DEFAULT", "ROWGUIDCOL", "SPARSE", "FOREIGN", "CLUSTERED", "NONCLUSTERED" };

    static string CreateTable(List<Tok> t, Ctx ctx)
    {
        int lp = t.FindIndex(x => x.K == TK.LP); int rp = Match(t, lp);
        string name = t[lp - 1].Sql;
        var defs = new List<List<Tok>>(); var cur = new List<Tok>(); int d = 0;
        for (int i = lp + 1; i < rp; i++)
        {
            if (t[i].K == TK.LP) d++; else if (t[i].K == TK.RP) d--;
            if (d == 0 && t[i].K == TK.Comma) { defs.Add(cur); cur = new(); } else cur.Add(t[i]);
        }
        if (cur.Count > 0) defs.Add(cur);
        var cols = new List<string>(); var cons = new List<string>(); string identity = null; var pks = new List<string>();
        foreach (var def in defs)
        {
            int i = 0;
            if (def[0].Is("CONSTRAINT")) i = 2;
            if (def[i].Is("PRIMARY") || def[i].Is("UNIQUE"))
            {
                int p = def.FindIndex(i, x => x.K == TK.LP); if (p < 0) continue;
                var list = "(" + Join(def.GetRange(p + 1, Match(def, p) - p - 1)) + ")";
                if (def[i].Is("PRIMARY")) pks.Add(list); else cons.Add("UNIQUE " + list);
                continue;
            }
            // Table-level FOREIGN KEY, CHECK and INDEX clauses are dropped, so these constraints
            // are not enforced. Column-level CHECK and REFERENCES are skipped the same way in
            // ColumnDef.
            if (def[i].Is("FOREIGN") || def[i].Is("CHECK") || def[i].Is("INDEX") || def[i].Is("PERIOD")) continue;
            var (sql, isIdentity, isPk) = ColumnDef(def, ctx);
            if (isIdentity) identity = def[0].Sql;
            if (isPk && !isIdentity) { pks.Add("(" + def[0].Sql + ")"); sql = sql.Replace(" PRIMARY KEY", ""); }
            cols.Add(sql);
        }
        foreach (var pk in pks) cons.Add((identity != null || pks.Count > 1 ? "UNIQUE " : "PRIMARY KEY ") + pk);
        return "CREATE TABLE " + name + " (\n  " + string.Join(",\n  ", cols.Concat(cons)) + "\n)";
    }

    static (string sql, bool identity, bool pk) ColumnDef(List<Tok> def, Ctx ctx)
    {
        string name = def[0].Sql; int i = 1; var type = new StringBuilder();
        if (i < def.Count && def[i].Is("AS")) throw new TsqlException("Computed columns are not supported by the stand-in.");
        while (i < def.Count && def[i].K == TK.Word && !ColStop.Contains(def[i].T)) { type.Append(type.Length > 0 ? " " : "").Append(def[i].T); i++; }
        if (i < def.Count && def[i].K == TK.LP)
        {
            int j = Match(def, i); var args = string.Concat(def.GetRange(i + 1, j - i - 1).Select(x => x.K == TK.Comma ? "," : x.T));
            if (args.Equals("max", StringComparison.OrdinalIgnoreCase)) type.Append(" max"); else type.Append('(').Append(args).Append(')');
            i = j + 1;
        }
        string ty = type.Length > 0 ? type.ToString() : "nvarchar";
        bool identity = false, pk = false, notNull = false, unique = false; string dflt = null;
        while (i < def.Count)
        {
            var x = def[i];
            // The IDENTITY seed and increment in parentheses are skipped. The column becomes
            // INTEGER PRIMARY KEY AUTOINCREMENT, counting from 1 by 1.
            if (x.Is("IDENTITY")) { identity = true; i++; if (i < def.Count && def[i].K == TK.LP) i = Match(def, i) + 1; }
            else if (x.Is("NOT") && i + 1 < def.Count && def[i + 1].Is("NULL")) { notNull = true; i += 2; }
            else if (x.Is("NOT") && i + 2 < def.Count && def[i + 1].Is("FOR")) i += 3;   // NOT FOR REPLICATION
            else if (x.Is("PRIMARY")) { pk = true; i += 2; }
            else if (x.Is("UNIQUE")) { unique = true; i++; }
            else if (x.Is("CONSTRAINT") || x.Is("COLLATE")) i += 2;
            else if (x.Is("DEFAULT"))
            {
                int s = ++i; int dd = 0;
                while (i < def.Count && !(dd == 0 && def[i].K == TK.Word && ColStop.Contains(def[i].T) && !def[i].Is("NULL")))
                { if (def[i].K == TK.LP) dd++; else if (def[i].K == TK.RP) dd--; i++; }
                dflt = Join(Expr(def.GetRange(s, i - s), ctx));
            }
            else if (x.Is("CHECK") || x.Is("REFERENCES"))
            {
                i++; while (i < def.Count && def[i].K != TK.LP && !ColStop.Contains(def[i].T)) i++;
                if (i < def.Count && def[i].K == TK.LP) i = Match(def, i) + 1;
                while (i < def.Count && (def[i].Is("ON") || def[i].Is("DELETE") || def[i].Is("UPDATE") || def[i].Is("CASCADE") || def[i].Is("NO") || def[i].Is("ACTION"))) i++;
            }
            else i++;   // NULL, CLUSTERED, ROWGUIDCOL, SPARSE, ...
        }
        if (identity) return (name + " INTEGER PRIMARY KEY AUTOINCREMENT", true, true);
        var sb = new StringBuilder(name + " " + ty);
        if (IsTextType(ty)) sb.Append(" COLLATE NOCASE");
        if (notNull) sb.Append(" NOT NULL");
        if (dflt != null) sb.Append(" DEFAULT (").Append(dflt).Append(')');
        if (unique) sb.Append(" UNIQUE");
        if (pk) sb.Append(" PRIMARY KEY");
        return (sb.ToString(), false, pk);
    }

    static string CreateIndex(List<Tok> t)
    {
        int ix = t.FindIndex(x => x.Is("INDEX")); int on = t.FindIndex(x => x.Is("ON"));
        string table = t[on + 1].Sql; int lp = on + 2; int rp = Match(t, lp);
        bool unique = t.Take(ix).Any(x => x.Is("UNIQUE"));
        string name = t[ix + 1].T;
        // The index is named table__name because SQLite index names are unique per database, while
        // SQL Server's are per table. Anything after the column list, such as INCLUDE or a filter
        // WHERE, is dropped.
        return $"CREATE {(unique ? "UNIQUE " : "")}INDEX IF NOT EXISTS \"{t[on + 1].T}__{name}\" ON {table} ({Join(t.GetRange(lp + 1, rp - lp - 1))})";
    }

    static string DropStmt(List<Tok> t)
    {
        bool ifExists = t.Count > 3 && t[2].Is("IF") && t[3].Is("EXISTS");
        var name = t[ifExists ? 4 : 2];
        if (t[1].Is("INDEX"))   // DROP INDEX ix ON t  /  DROP INDEX t.ix
        {
            int on = t.FindIndex(x => x.Is("ON"));
            string tbl = on > 0 ? t[on + 1].T : name.T, ix = on > 0 ? name.T : t[^1].T;
            return $"DROP INDEX IF EXISTS \"{tbl}__{ix}\"";
        }
        // IF EXISTS is always added, so dropping a table or view that does not exist gives no
        // error, unlike SQL Server without IF EXISTS.
        return $"DROP {t[1].T.ToUpperInvariant()} IF EXISTS {name.Sql}";
    }

    static string AlterTable(List<Tok> t, Ctx ctx)
    {
        string table = t[2].Sql;
        if (t.Count > 3 && t[3].Is("ADD") && !(t.Count > 4 && (t[4].Is("CONSTRAINT") || t[4].Is("PRIMARY") || t[4].Is("FOREIGN") || t[4].Is("UNIQUE") || t[4].Is("CHECK"))))
        {
            var defs = new List<List<Tok>>(); var cur = new List<Tok>(); int d = 0;
            for (int i = 4; i < t.Count; i++)
            {
                if (t[i].K == TK.LP) d++; else if (t[i].K == TK.RP) d--;
                if (d == 0 && t[i].K == TK.Comma) { defs.Add(cur); cur = new(); } else cur.Add(t[i]);
            }
            defs.Add(cur);
            return string.Join(";\n", defs.Select(def => $"ALTER TABLE {table} ADD COLUMN {ColumnDef(def, ctx).sql}"));
        }
        if (t.Count > 3 && t[3].Is("ADD")) return "";   // constraints: not kept
        throw new TsqlException("The SQL Server stand-in supports only ALTER TABLE ... ADD column.");
    }
}

sealed class TsqlException : Exception { public TsqlException(string m) : base(m) { } }

/// <summary>T-SQL functions registered on every SQLite connection (names as the translator writes them).</summary>
static class TsqlFuncs
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static void Register(Microsoft.Data.Sqlite.SqliteConnection c)
    {
        c.CreateFunction("tsql_convert", (string type, object v) => Convert(type, v, null, false));
        c.CreateFunction("tsql_convert", (string type, object v, object style) => Convert(type, v, style, false));
        c.CreateFunction("tsql_try_convert", (string type, object v) => Convert(type, v, null, true));
        c.CreateFunction("tsql_try_convert", (string type, object v, object style) => Convert(type, v, style, true));
        c.CreateFunction("tsql_len", (object v) => v == null ? null : (object)(long)Str(v).TrimEnd(' ').Length, true);
        // Every string counts two bytes per character, as nvarchar does. SQL Server gives one byte
        // per character for varchar in single-byte collations.
        c.CreateFunction("tsql_datalength", (object v) => v == null ? null : v is byte[] b ? b.Length : (object)(long)(Str(v).Length * 2), true);
        c.CreateFunction("tsql_left", (string s, long n) => s == null ? null : s[..(int)Math.Min(Math.Max(n, 0), s.Length)], true);
        c.CreateFunction("tsql_right", (string s, long n) => s == null ? null : s[(int)(s.Length - Math.Min(Math.Max(n, 0), s.Length))..], true);
        c.CreateFunction("tsql_charindex", (string f, string s) => f == null || s == null ? null : (object)(long)(s.IndexOf(f, StringComparison.OrdinalIgnoreCase) + 1), true);
        c.CreateFunction("tsql_charindex", (string f, string s, long st) => f == null || s == null ? null : (object)(long)(s.IndexOf(f, (int)Math.Clamp(st - 1, 0, s.Length), StringComparison.OrdinalIgnoreCase) + 1), true);
        c.CreateFunction("tsql_year", (object v) => Date(v) is DateTime d ? d.Year : (object)null, true);
        c.CreateFunction("tsql_month", (object v) => Date(v) is DateTime d ? d.Month : (object)null, true);
        c.CreateFunction("tsql_day", (object v) => Date(v) is DateTime d ? d.Day : (object)null, true);
        c.CreateFunction("tsql_newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
        c.CreateFunction("tsql_replicate", (string s, long n) => s == null ? null : string.Concat(Enumerable.Repeat(s, (int)Math.Max(0, n))), true);
        c.CreateFunction("tsql_space", (long n) => new string(' ', (int)Math.Max(0, n)), true);
        // Only the one-argument form of STR is registered, with length 10 and no decimals. A
        // number wider than 10 is not replaced by asterisks as in SQL Server, just left unpadded.
        c.CreateFunction("tsql_str", (object v) => v == null ? null : System.Convert.ToDouble(v, Inv).ToString("0", Inv).PadLeft(10), true);
        c.CreateFunction("tsql_isnumeric", (object v) => v is long || v is double || (v is string s && double.TryParse(s, NumberStyles.Any, Inv, out _)) ? 1L : 0L, true);
        c.CreateFunction("tsql_ceiling", (double? v) => v.HasValue ? Math.Ceiling(v.Value) : (double?)null, true);
        c.CreateFunction("tsql_floor", (double? v) => v.HasValue ? Math.Floor(v.Value) : (double?)null, true);
        c.CreateFunction("tsql_square", (double? v) => v.HasValue ? v * v : null, true);
        c.CreateFunction("tsql_dateadd", (string part, long n, object v) =>
        {
            if (Date(v) is not DateTime d) return null;
            var r = part switch
            {
                "year" or "yy" or "yyyy" => d.AddYears((int)n), "quarter" or "qq" or "q" => d.AddMonths(3 * (int)n),
                "month" or "mm" or "m" => d.AddMonths((int)n), "day" or "dd" or "d" or "dayofyear" or "dy" or "y" or "weekday" or "dw" => d.AddDays(n),
                "week" or "wk" or "ww" => d.AddDays(7 * n), "hour" or "hh" => d.AddHours(n), "minute" or "mi" or "n" => d.AddMinutes(n),
                "second" or "ss" or "s" => d.AddSeconds(n), "millisecond" or "ms" => d.AddMilliseconds(n), _ => throw new TsqlException("dateadd: unknown datepart " + part)
            };
            return v is string s && s.Trim().Length == 10 && r.TimeOfDay == TimeSpan.Zero ? r.ToString("yyyy-MM-dd", Inv) : r.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
        });
        c.CreateFunction("tsql_datediff", (string part, object a, object b) =>
        {
            if (Date(a) is not DateTime x || Date(b) is not DateTime y) return null;
            return (object)(part switch
            {
                "year" or "yy" or "yyyy" => (long)(y.Year - x.Year), "quarter" or "qq" or "q" => (long)((y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3)),
                "month" or "mm" or "m" => (long)(y.Year * 12 + y.Month - x.Year * 12 - x.Month), "day" or "dd" or "d" or "dy" or "y" => (long)(y.Date - x.Date).TotalDays,
                "week" or "wk" or "ww" => (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7),
                "hour" or "hh" => (long)Math.Floor((Trunc(y, 60) - Trunc(x, 60)).TotalHours), "minute" or "mi" or "n" => (long)(Trunc(y, 1) - Trunc(x, 1)).TotalMinutes,
                "second" or "ss" or "s" => (long)(y.AddTicks(-(y.Ticks % TimeSpan.TicksPerSecond)) - x.AddTicks(-(x.Ticks % TimeSpan.TicksPerSecond))).TotalSeconds,
                "millisecond" or "ms" => (long)(y - x).TotalMilliseconds, _ => throw new TsqlException("datediff: unknown datepart " + part)
            });
        });
        // weekday counts Sunday as 1, the us_english default, and no SET DATEFIRST can change it.
        c.CreateFunction("tsql_datepart", (string part, object v) => Date(v) is DateTime d ? (object)(long)(part switch
        {
            "year" or "yy" or "yyyy" => d.Year, "quarter" or "qq" or "q" => (d.Month - 1) / 3 + 1, "month" or "mm" or "m" => d.Month,
            "day" or "dd" or "d" => d.Day, "dayofyear" or "dy" or "y" => d.DayOfYear, "weekday" or "dw" => (int)d.DayOfWeek + 1,
            "week" or "wk" or "ww" => Inv.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday),
            "hour" or "hh" => d.Hour, "minute" or "mi" or "n" => d.Minute, "second" or "ss" or "s" => d.Second, "millisecond" or "ms" => d.Millisecond,
            _ => throw new TsqlException("datepart: unknown datepart " + part)
        }) : null, true);
        // Only month and weekday names are produced. Any other datepart gives null here, where SQL
        // Server returns the part as text.
        c.CreateFunction("tsql_datename", (string part, object v) => Date(v) is DateTime d ? (part switch
        {
            "month" or "mm" or "m" => d.ToString("MMMM", Inv), "weekday" or "dw" => d.ToString("dddd", Inv), _ => null
        }) : null, true);
    }
    static DateTime Trunc(DateTime d, int minutes) => new(d.Ticks - d.Ticks % (TimeSpan.TicksPerMinute * minutes));

    static string Str(object v) => v switch { null => null, string s => s, double d => FloatText(d), byte[] b => System.Text.Encoding.Unicode.GetString(b), _ => System.Convert.ToString(v, Inv) };
    static string FloatText(double d) => Math.Abs(d) < 1e15 && Math.Abs(d) >= 1e-4 || d == 0 ? d.ToString("0.##############", Inv) : d.ToString("0.#####e+0", Inv);

    static readonly string[] DateForms = {
        "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss",
        "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "yyyy.MM.dd", "MM/dd/yyyy", "MM/dd/yyyy HH:mm:ss", "M/d/yyyy", "M/d/yyyy h:mm:ss tt" };

    /// <summary>A date held as text (or a DateTime) -> DateTime, by the forms SQL Server reads under us_english.</summary>
    public static DateTime? Date(object v, bool strict = false)
    {
        if (v is DateTime dt) return dt;
        if (v is not string s) return null;
        s = s.Trim();
        if (DateTime.TryParseExact(s, DateForms, Inv, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
        if (!strict && DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
        return null;
    }

    static string StyleFormat(long style) => style switch
    {
        0 or 100 => "MMM dd yyyy hh:mmtt", 1 => "MM/dd/yy", 101 => "MM/dd/yyyy", 2 => "yy.MM.dd", 102 => "yyyy.MM.dd", 3 => "dd/MM/yy", 103 => "dd/MM/yyyy",
        4 => "dd.MM.yy", 104 => "dd.MM.yyyy", 5 => "dd-MM-yy", 105 => "dd-MM-yyyy", 6 => "dd MMM yy", 106 => "dd MMM yyyy", 7 => "MMM dd, yy", 107 => "MMM dd, yyyy",
        8 or 108 or 24 => "HH:mm:ss", 9 or 109 => "MMM dd yyyy hh:mm:ss:ffftt", 10 => "MM-dd-yy", 110 => "MM-dd-yyyy", 11 => "yy/MM/dd", 111 => "yyyy/MM/dd",
        12 => "yyMMdd", 112 => "yyyyMMdd", 13 or 113 => "dd MMM yyyy HH:mm:ss:fff", 14 or 114 => "HH:mm:ss:fff", 20 or 120 => "yyyy-MM-dd HH:mm:ss",
        21 or 121 or 25 => "yyyy-MM-dd HH:mm:ss.fff", 23 => "yyyy-MM-dd", 126 or 127 => "yyyy-MM-ddTHH:mm:ss.fff",
        _ => throw new TsqlException($"{style} is not a valid style number when converting to or from a date.")
    };
    static string FormatDate(DateTime d, long style)
    {
        string s = d.ToString(StyleFormat(style), Inv);
        if (style is 0 or 100 or 9 or 109) { s = s[..4] + (d.Day < 10 ? " " + d.Day : d.Day.ToString()) + s[6..]; int h = d.Hour % 12 == 0 ? 12 : d.Hour % 12; s = s[..12] + (h < 10 ? " " + h : h.ToString()) + s[14..]; }
        return s;
    }

    /// <summary>CONVERT(type, value[, style]) / CAST(value AS type) on the SQLite values.</summary>
    public static object Convert(string type, object v, object style, bool tryOnly)
    {
        if (v == null || v is DBNull) return null;
        string t = type.ToLowerInvariant().Replace(" ", ""); int p = t.IndexOf('(');
        string bt = p < 0 ? t : t[..p]; string args = p < 0 ? "" : t[(p + 1)..].TrimEnd(')');
        long? st = style == null ? null : System.Convert.ToInt64(style, Inv);
        try
        {
            switch (bt)
            {
                case "int": case "bigint": case "smallint": case "tinyint":
                    if (v is long) return v;
                    if (v is double dd) return (long)Math.Truncate(dd);
                    var s0 = Str(v).Trim(); if (s0 == "") return 0L;
                    if (long.TryParse(s0, NumberStyles.AllowLeadingSign, Inv, out var l)) return l;
                    throw new TsqlException($"Conversion failed when converting the varchar value '{Str(v)}' to data type {bt}.");
                case "bit":
                    if (v is string sb) return sb.Trim().ToLowerInvariant() switch { "true" => 1L, "false" => 0L, var o => double.Parse(o, Inv) != 0 ? 1L : 0L };
                    return System.Convert.ToDouble(v, Inv) != 0 ? 1L : 0L;
                case "decimal": case "numeric": case "money": case "smallmoney":
                    // Precision is ignored, so values too large for the declared decimal type
                    // raise no arithmetic overflow. With a scale above 0 the result is a double
                    // rather than an exact decimal, e.g. decimal(10,2) of '1.005' gives 1.01 as a
                    // double.
                    int scale = bt.EndsWith("money") ? 4 : args.Contains(',') ? int.Parse(args.Split(',')[1], Inv) : 0;
                    var dec = v is string s1 ? decimal.Parse(s1.Trim(), NumberStyles.Float, Inv) : System.Convert.ToDecimal(v, Inv);
                    dec = Math.Round(dec, scale, MidpointRounding.AwayFromZero);
                    return scale == 0 ? (object)(long)dec : (double)dec;
                case "float": case "real":
                    return v is string s2 ? double.Parse(s2.Trim(), NumberStyles.Float, Inv) : System.Convert.ToDouble(v, Inv);
                case "date": case "datetime": case "smalldatetime": case "datetime2": case "datetimeoffset": case "time":
                    DateTime? d = v is string s3 && st.HasValue && DateTime.TryParseExact(s3.Trim(), StyleFormat(st.Value), Inv, DateTimeStyles.AllowWhiteSpaces, out var ds) ? ds : Date(v);
                    if (d == null) throw new TsqlException("Conversion failed when converting date and/or time from character string.");
                    // time drops fractional seconds, datetime2 keeps only three fraction digits
                    // instead of up to seven, and datetimeoffset loses its offset.
                    return bt == "date" ? d.Value.ToString("yyyy-MM-dd", Inv) : bt == "time" ? d.Value.ToString("HH:mm:ss", Inv) : d.Value.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
                // A conversion to uniqueidentifier does not check that the text is a GUID, so any
                // string passes through, where SQL Server raises a conversion error.
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname": case "uniqueidentifier":
                    string r = (st.HasValue && Date(v, true) is DateTime sd) ? FormatDate(sd, st.Value) : Str(v);
                    int n = args == "" ? (bt is "text" or "ntext" or "uniqueidentifier" ? int.MaxValue : 30) : args == "max" ? int.MaxValue : int.Parse(args, Inv);
                    if (r.Length > n) r = r[..n];
                    if (bt is "char" or "nchar" && r.Length < n) r = r.PadRight(n);
                    return r;
                default:
                    return v;
            }
        }
        catch (Exception) when (tryOnly) { return null; }
        catch (FormatException) { throw new TsqlException($"Conversion failed when converting the value '{Str(v)}' to data type {bt}."); }
    }
}
