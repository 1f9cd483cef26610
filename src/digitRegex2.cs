/*
 * Wraps Regex with option state kept in static fields. SetRegexOptions switches each of nine
 * options on or off from one option string. ReplaceX and MatchX build their regex from all nine.
 * MatchX stores its match in a static field that GetMatchGroups and GetNextMatch read, so MatchX
 * must run first and all instances share that match. EnsureCrLf and NormalizeToCr rewrite line
 * endings.
 */
using System;
using System.Text.RegularExpressions;


class digitRegex2
{
    private static Match m;

    /// <summary>
    /// Each field holds either its own flag or None; ReplaceX and MatchX OR all nine together.
    /// </summary>
    private static RegexOptions IgnoreCase = RegexOptions.None;
    private static RegexOptions Singleline = RegexOptions.None;
    private static RegexOptions Compiled = RegexOptions.None;
    private static RegexOptions CultureInvariant = RegexOptions.None;
    private static RegexOptions ECMAScript = RegexOptions.None;
    private static RegexOptions ExplicitCapture = RegexOptions.None;
    private static RegexOptions IgnorePatternWhitespace = RegexOptions.None;
    private static RegexOptions Multiline = RegexOptions.None;
    private static RegexOptions RightToLeft = RegexOptions.None;



    /// <summary>
    /// Every call resets all nine options; for example, "ignorecase multiline" returns "IgnoreCase
    /// Multiline " and sets the other seven to None.
    /// </summary>
    public string SetRegexOptions(string op)
    {
        string st = SetOp("IgnoreCase", op, RegexOptions.IgnoreCase);
        st += SetOp("Singleline", op, RegexOptions.Singleline);
        st += SetOp("Compiled", op, RegexOptions.Compiled);
        st += SetOp("CultureInvariant", op, RegexOptions.CultureInvariant);
        st += SetOp("ECMAScript", op, RegexOptions.ECMAScript);
        st += SetOp("ExplicitCapture", op, RegexOptions.ExplicitCapture);
        st += SetOp("IgnorePatternWhitespace", op, RegexOptions.IgnorePatternWhitespace);
        st += SetOp("Multiline", op, RegexOptions.Multiline);
        st += SetOp("RightToLeft", op, RegexOptions.RightToLeft);
        return st;
    }



    public string SetOp(string Sr, string op, RegexOptions ro)
    {
        // The option name is the pattern, matched without case anywhere in op, so "IGNORECASE" or
        // a longer word containing it also counts.
        Regex tRegex = new Regex(Sr, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if ((tRegex.IsMatch(op) == false))
        {
            ro = RegexOptions.None;
        }

        if (("IgnoreCase" == Sr))
        {
            IgnoreCase = ro;
        }

        if (("Singleline" == Sr))
        {
            Singleline = ro;
        }

        if (("Compiled" == Sr))
        {
            Compiled = ro;
        }

        if (("CultureInvariant" == Sr))
        {
            CultureInvariant = ro;
        }

        if (("ECMAScript" == Sr))
        {
            ECMAScript = ro;
        }

        if (("ExplicitCapture" == Sr))
        {
            ExplicitCapture = ro;
        }

        if (("IgnorePatternWhitespace" == Sr))
        {
            IgnorePatternWhitespace = ro;
        }

        if (("Multiline" == Sr))
        {
            Multiline = ro;
        }

        if (("RightToLeft" == Sr))
        {
            RightToLeft = ro;
        }

        string result_SetOp = "";
        // Returns the option name followed by a space when it was switched on, otherwise an empty
        // string.
        if (RegexOptions.None != ro)
        {
            result_SetOp = Sr + " ";
        }
        IDisposable disposable = tRegex as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }
        return result_SetOp;
    }

    public string ReplaceX(string StrRegex, string source, string replacewith)
    {
        // If ECMAScript is combined with any option other than IgnoreCase, Multiline or Compiled,
        // the Regex constructor throws ArgumentOutOfRangeException.
        Regex tRegex = new Regex(StrRegex, IgnoreCase | Singleline | Compiled | CultureInvariant | ECMAScript | ExplicitCapture | IgnorePatternWhitespace | Multiline | RightToLeft);
        string ReplaceX_Ref = tRegex.Replace(source, replacewith);
        IDisposable disposable = tRegex as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }
        return ReplaceX_Ref;
    }

    public string MatchX(string StrRegex, string source)
    {
        ////改行コードを正規化します
        Regex r2 = new Regex("\r\n", RegexOptions.Singleline);
        // Lone CRs become CRLF only when the text has no CRLF at all; "a\rb" becomes "a\r\nb",
        // while LF-only or mixed text is left as it is.
        if ((r2.IsMatch(source) == false))
        {
            r2 = new Regex("\r", RegexOptions.Singleline);
            source = r2.Replace(source, "\r\n");
        }


        // Match オブジェクトを初期化します
        Regex tRegex = new Regex(StrRegex, IgnoreCase | Singleline | Compiled | CultureInvariant | ECMAScript | ExplicitCapture | IgnorePatternWhitespace | Multiline | RightToLeft);
        // Stored in the static m so GetMatchGroups and GetNextMatch can continue from it.
        m = tRegex.Match(source);
        IDisposable disposable = tRegex as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }

        // A failed match gives an empty string.
        return m.ToString();
        // 検索文字列が見つからないときは、Empty になります

    }

    /// <summary>
    /// Needs an earlier MatchX; an unknown group name returns an empty string.
    /// </summary>
    public string GetMatchGroups(string g)
    {
        //キャプチャしたグループを表示 
        return m.Groups[g].Value;
    }

    public string GetNextMatch()
    {
        // Moves the shared match forward; once the matches run out, this and every further call
        // return an empty string.
        m = m.NextMatch();
        //検索文字列が見つからないときは、Empty になります
        return m.Value;
    }

    public string EnsureCrLf(string source)
    {
        //改行コードを正規化します
        Regex r2 = new Regex("\r\n", RegexOptions.Singleline);
        // Same rule as in MatchX: CRs are converted only in text without any CRLF.
        if ((r2.IsMatch(source) == false))
        {
            r2 = new Regex("\r", RegexOptions.Singleline);
            source = r2.Replace(source, "\r\n");
        }
        IDisposable disposable = r2 as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }
        return source;
    }

    public string NormalizeToCr(string source)
    {
        //改行コードを正規化します
        Regex r2 = new Regex("\r\n", RegexOptions.Singleline);
        // CRLF must become CR before lone LFs are handled; the other order would turn "\r\n" into
        // "\r\r". For example, "a\r\nb\nc" becomes "a\rb\rc".
        if ((r2.IsMatch(source) == true))
        {
            r2 = new Regex("\r\n", RegexOptions.Singleline);
            source = r2.Replace(source, "\r");
        }
        r2 = new Regex("\n", RegexOptions.Singleline);
        if ((r2.IsMatch(source) == true))
        {
            r2 = new Regex("\n", RegexOptions.Singleline);
            source = r2.Replace(source, "\r");
        }

        IDisposable disposable = r2 as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }
        return source;
    }

}
