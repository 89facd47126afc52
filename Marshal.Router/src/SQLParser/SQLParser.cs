/*
 * Parses a SQL filter expression into an operator tree, writes it back as text, and extracts
 * name/value bindings from a statement. CParser lexes the input with CLEX and turns the lexical
 * tokens into a flat list of copies of the _known templates, nesting parenthesised groups as
 * Children. It then builds the tree by repeatedly splitting the list at its loosest-binding token
 * and keeps the root in Top. Refactor walks the tree back into lexical tokens, adding parentheses
 * only where precedence needs them, and Replace, Occurances and Traverse walk the same tree.
 * SQLNameValue cuts the WHERE text and the SELECT column list out of a JSON statement, parses the
 * WHERE text, and pairs each name compared with "=" with the other operand or with the bound
 * parameter that fills its "?".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

using R2B.JSON;

namespace Marshal.Router.SQLParser
{

  public class CParser
  {
    /// <summary>
    /// Templates for every parser token kind, each giving type, fixed text (null where the text
    /// comes from the input), operand count, precedence and, for one-operand tokens, whether the
    /// operand follows. A larger precedence number binds more loosely, so Parse splits at it first:
    /// "a + b * c" splits at "+" (4) before "*" (3).
    /// </summary>
    static private CParserToken[] _known = new CParserToken[]
    {
      new CParserToken(EParserToken.Block,         null,         1, 0, true),
      new CParserToken(EParserToken.AttributeName, null,         0, 1),
      new CParserToken(EParserToken.FunctionName,  null,         1, 1, true),
      new CParserToken(EParserToken.StringConstant,null,         0, 1),
      new CParserToken(EParserToken.NumericConstant,null,         0, 1),
      new CParserToken(EParserToken.Constant,      "null",       0, 1),
      new CParserToken(EParserToken.Constant,      "*",          0, 1),
      new CParserToken(EParserToken.CompositeName, ".",          2, 2),
      new CParserToken(EParserToken.Unary,         "-",          1, 2, true),
      new CParserToken(EParserToken.Operator,      "*",          2, 3),
      new CParserToken(EParserToken.Operator,      "/",          2, 3),
      new CParserToken(EParserToken.Operator,      "%",          2, 3),
      new CParserToken(EParserToken.Operator,      "+",          2, 4),
      new CParserToken(EParserToken.Operator,      "-",          2, 4),
      new CParserToken(EParserToken.Operator,      "like",       2, 5),
      new CParserToken(EParserToken.Operator,      "not like",   2, 5),
      new CParserToken(EParserToken.Operator,      "is null",    1, 5, false),
      new CParserToken(EParserToken.Operator,      "is not null",1, 5, false),
      new CParserToken(EParserToken.Operator,      "=",          2, 5),
      new CParserToken(EParserToken.Operator,      ">",          2, 5),
      new CParserToken(EParserToken.Operator,      "<",          2, 5),
      new CParserToken(EParserToken.Operator,      ">=",         2, 5),
      new CParserToken(EParserToken.Operator,      "<=",         2, 5),
      new CParserToken(EParserToken.Operator,      "!=",         2, 5),
      new CParserToken(EParserToken.Operator,      "<>",         2, 5),
      new CParserToken(EParserToken.Operator,      "!>",         2, 5),
      new CParserToken(EParserToken.Operator,      "!<",         2, 5),
      new CParserToken(EParserToken.Operator,      "not",        1, 6, true),
      new CParserToken(EParserToken.Operator,      "and",        2, 7),
      new CParserToken(EParserToken.Operator,      "&&",         2, 7),
      new CParserToken(EParserToken.Operator,      "or",         2, 8),
      new CParserToken(EParserToken.Operator,      "||",         2, 8),
      new CParserToken(EParserToken.Operator,      "asc",        1, 8, false),
      new CParserToken(EParserToken.Operator,      "ascending",  1, 8, false),
      new CParserToken(EParserToken.Operator,      "desc",       1, 8, false),
      new CParserToken(EParserToken.Operator,      "descending", 1, 8, false),
      new CParserToken(EParserToken.Operator,      "all",        1, 8, true),
      new CParserToken(EParserToken.Operator,      "distinct",   1, 8, true),
      new CParserToken(EParserToken.Enumerator,    ",",          2, 9),
    };
    /// <summary>
    /// Root of the tree built by the constructor; null when the input yields no tokens.
    /// </summary>
    CParserToken _top;
    public CParserToken Top { get { return _top; } }

    /// <summary>
    /// A null text matches only a template with null text, so names and literals find their generic
    /// entry; other text is lower-cased first, so "AND" finds "and". Returns the first match, or
    /// null, as for a column name looked up as AttributeName with its own text.
    /// </summary>
    protected CParserToken FindKnown(EParserToken type, string token)
    {
      foreach(CParserToken cpt in _known)
      {
        if (cpt.Type == type)
          if ((token == null && cpt.Token == null) || (token != null && cpt.Token != null && token.ToLower().CompareTo(cpt.Token) == 0))
            return cpt;
      }
      return null;
    }//FindKnown

    /// <summary>
    /// True only when right has a template and left either has none or a smaller precedence number,
    /// meaning right binds more loosely. Names, literals and functions carry their own text and
    /// find no template. Examples: left "*" (3) with right "+" (4) gives true; "+" with "+" gives
    /// false; a column name with "=" gives true.
    /// </summary>
    protected bool RightHasHigherPrecedence(CParserToken left, CParserToken right)
    {
      CParserToken    clp = FindKnown(left.Type,  left.Token),
                      crp = FindKnown(right.Type, right.Token);
      if (crp != null)
      {
        if (clp == null || crp == null || clp.Precedence < crp.Precedence)
          return true;
      }
      return false;
    }//RightHasHigherPrecedence
    /// <summary>
    /// Picks the loosest-binding token. Of equal precedence, the last two-operand operator is
    /// taken, so "a - b - c" splits at the second "-" and its left side becomes "a - b"; otherwise
    /// the first is kept, so a "," list splits at its first ",".
    /// </summary>
    protected CParserToken FindHighestPrecedence(List<CParserToken> list)
    {
      CParserToken c = null;
      // An empty list returns null; names and literals (0) lose to blocks and function calls (1),
      // which lose to every operator.
      foreach(CParserToken cpt in list)
        c = (c == null || c.Precedence < cpt.Precedence || (c.Precedence == cpt.Precedence && IsLeftGrouped(cpt))) ? cpt : c;
      return c;
    }//FindHighestPrecedence
    /// <summary>
    /// Two-operand operators group to the left; FindHighestPrecedence and Refactor both rest on it.
    /// </summary>
    protected static bool IsLeftGrouped(CParserToken token)
    {
      return token.Type == EParserToken.Operator && token.NumberOfExits == 2;
    }//IsLeftGrouped
    /// <summary>
    /// Tokens are matched by reference, not text, so repeated "-" tokens stay distinct. If the
    /// token is absent, leftOf true returns the whole list and false an empty one.
    /// </summary>
    protected List<CParserToken> Split(bool leftOf, CParserToken token, List<CParserToken> list)
    {
      List<CParserToken>  rt = new List<CParserToken>();
      bool                on = leftOf;

      foreach(CParserToken cpt in list)
      {
        if (leftOf && cpt == token)
          break;
        if (on)
          rt.Add(cpt);
        if (!leftOf && cpt == token)
          on = true;
      }
      return rt;
    }//Split

    /// <summary>
    /// First stage: maps lexical tokens one-for-one onto template copies, recursing into
    /// parenthesised blocks. Branch order matters: "," is tried as an enumerator before the
    /// operator table, and a name directly followed by a block becomes a function call that takes
    /// that block as its Children.
    /// </summary>
    protected List<CParserToken> Parse(List<CLEXToken> lexicalTokens)
    {
      List<CParserToken> rt = new List<CParserToken>();
      for (int i = 0; i < lexicalTokens.Count; i++)
      {
        if (lexicalTokens[i].Type == ELEXToken.Block)
        {
          CParserToken block = new CParserToken(FindKnown(EParserToken.Block, null));
          block.Children.AddRange(Parse(lexicalTokens[i].Children));
          rt.Add(block);
        }
        else
          if (lexicalTokens[i].Type == ELEXToken.Operator && FindKnown(EParserToken.Enumerator, lexicalTokens[i].Token) != null)
            rt.Add(new CParserToken(FindKnown(EParserToken.Enumerator, lexicalTokens[i].Token)));
          else
            if (lexicalTokens[i].Type == ELEXToken.Operator && FindKnown(EParserToken.Operator, lexicalTokens[i].Token) != null)
            {
              // A "-" at the start or after another operator is negation, as in "a * -b";
              // elsewhere it is subtraction.
              if (IsRightUnary(lexicalTokens, i))
                rt.Add(new CParserToken(FindKnown(EParserToken.Unary, lexicalTokens[i].Token)));
              else
                rt.Add(new CParserToken(FindKnown(EParserToken.Operator, lexicalTokens[i].Token)));
            }
            else
              if (lexicalTokens[i].Type == ELEXToken.Name && i < lexicalTokens.Count - 1 && lexicalTokens[i + 1].Type == ELEXToken.Block)
              {
                CParserToken fName = new CParserToken(FindKnown(EParserToken.FunctionName, null));
                fName.Token = lexicalTokens[i].Value;
                fName.Children.AddRange(Parse(lexicalTokens[i+1].Children));
                rt.Add(fName);
                // Skips the argument block already taken as the function's Children.
                i++;
              }
              else
                if (lexicalTokens[i].Type == ELEXToken.Name && lexicalTokens[i].Token == ".")
                {
                  // A name whose lexical text is "." becomes a CompositeName (precedence 2, two
                  // operands), which later takes the names on either side as its exits, so "t.c"
                  // becomes "." over t and c.
                  CParserToken cmpName = new CParserToken(FindKnown(EParserToken.CompositeName, lexicalTokens[i].Token));
                  cmpName.Token = lexicalTokens[i].Value;
                  rt.Add(cmpName);
                }
                else
                  if (lexicalTokens[i].Type == ELEXToken.Name)
                  {
                    CParserToken atName = new CParserToken(FindKnown(EParserToken.AttributeName, null));
                    atName.Token = lexicalTokens[i].Value;
                    rt.Add(atName);
                  }
                  else
                    if (lexicalTokens[i].Type == ELEXToken.Constant)
                    {
                      // The lexical text picks the "null" or "*" template, while Token takes the
                      // lexical value.
                      CParserToken cpt = new CParserToken(FindKnown(EParserToken.Constant, lexicalTokens[i].Token));
                      cpt.Token = lexicalTokens[i].Value;
                      rt.Add(cpt);
                    }
                    else
                      if (lexicalTokens[i].Type == ELEXToken.StringConstant)
                      {
                        CParserToken cpt = new CParserToken(FindKnown(EParserToken.StringConstant, null));
                        cpt.Token = lexicalTokens[i].Value;
                        rt.Add(cpt);
                      }
                      else
                        if (lexicalTokens[i].Type == ELEXToken.NumericConstant)
                        {
                          CParserToken cpt = new CParserToken(FindKnown(EParserToken.NumericConstant, null));
                          cpt.Token = lexicalTokens[i].Value;
                          rt.Add(cpt);
                        }
      }//for
      return rt;
    }//Parse
    /// <summary>
    /// Second stage: takes the loosest token as the root and parses the tokens on each side as its
    /// operands. A block yields the tree of its contents, so parentheses leave no node. Throws when
    /// an operator ends with the wrong operand count, e.g. "a +" gives "Parser: Operator '+'
    /// requires 2 operands!".
    /// </summary>
    protected CParserToken Parse(List<CParserToken> list)
    {
      CParserToken    top = FindHighestPrecedence(list);
      if (top != null)
      {
        if (top.Type == EParserToken.Block)
          return Parse(top.Children);
        if (top.Type == EParserToken.FunctionName)
        {
          CParserToken chld;
          // A "," list splits at its first comma, so arguments form "," nodes nested to the right;
          // following Exits[1] and keeping each Exits[0] turns f(a, b, c) into exits a, b, c. With
          // no arguments there are no exits, and the operand check below is not reached.
          for(chld = Parse(top.Children); chld != null && chld.Type == EParserToken.Enumerator; chld = chld.Exits[1])
            top.Exits.Add(chld.Exits[0]);
          if (chld != null)
            top.Exits.Add(chld);
          return top;
        }
        else 
          if (top.NumberOfExits == 1)
          {
            // A prefix operator (UnaryRight true) takes the tokens after it, a postfix one such as
            // "is null" the tokens before it.
            CParserToken right = Parse(Split(!top.UnaryRight, top, list));
            if (right != null)
              top.Exits.Add(right);
          }
          else
            if (top.NumberOfExits == 2)
            {
              CParserToken left = Parse(Split(true, top, list));
              if (left != null)
                top.Exits.Add(left);
              CParserToken right = Parse(Split(false, top, list));
              if (right != null)
                top.Exits.Add(right);
            }
        if (top.Exits.Count != top.NumberOfExits)
          throw new Exception("Parser: " + top.Type + " '" + top.Token + "' requires " + top.NumberOfExits.ToString() + " operands!");
      }//if
      return top;
    }//Parse
    /// <summary>
    /// Only "-" has a Unary template, so "not" and "distinct" remain one-operand Operators. A "-"
    /// after a block, as in "(a) - b", is binary because the block is not an operator.
    /// </summary>
    protected bool IsRightUnary(List<CLEXToken> list, int i)
    {
      if (i == 0 && FindKnown(EParserToken.Unary, list[i].Token) != null)
        return true;
      if (i > 0 && list[i-1].Type == ELEXToken.Operator && FindKnown(EParserToken.Unary, list[i].Token) != null)
        return true;
      return false;
    }//IsRightUnary
    /// <summary>
    /// Refactor turns Top into lexical tokens and CLEX.Refactor joins them into text.
    /// </summary>
    public string RefactorTop()
    {
      List<CLEXToken> reformatted = new List<CLEXToken>();

      Refactor(reformatted, Top); 
      return new CLEX().Refactor(reformatted);
    }//RefactorTop

    /// <summary>
    /// Parentheses come from precedence alone, so the output follows the tree's grouping, not the
    /// input's parentheses.
    /// </summary>
    public void Refactor(List<CLEXToken> list, CParserToken top)
    {
      switch(top.Type)
      {
        // Parsed trees hold no Block nodes, since Parse replaces each block with its contents.
        case EParserToken.Block:
          break;
        case EParserToken.AttributeName:
          list.Add(new CLEXToken(ELEXToken.Name, top.Token).QuoteName());
          break;
        case EParserToken.CompositeName:
          Refactor(list, top.Exits[0]);
          list.Add(new CLEXToken(ELEXToken.Name, top.Token).QuoteName());
          Refactor(list, top.Exits[1]);
          break;
        case EParserToken.Constant:
          list.Add(new CLEXToken(ELEXToken.Constant, top.Token));
          break;
        case EParserToken.FunctionName:
          list.Add(new CLEXToken(ELEXToken.Name, top.Token));
          RefactorFunctionChildren(list, top);
          break;
        case EParserToken.NumericConstant:
          // Reads and writes numbers with the invariant culture, so "1.5" stays "1.5" under a
          // comma-decimal culture.
          list.Add(new CLEXToken(ELEXToken.NumericConstant, Convert.ToDouble(top.Token, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
          break;
        case EParserToken.Operator:
        case EParserToken.Enumerator:
          // A prefix operator writes itself before its operand; a postfix one falls to the else
          // branch, which writes the operand first and has no second exit.
          if (top.Exits.Count == 1 && top.UnaryRight)
          {
            list.Add(new CLEXToken(ELEXToken.Operator, top.Token));
            RefactorOperatorChild(list, top, 0, RightHasHigherPrecedence(top, top.Exits[0]));
          }
          else
          {
            // A two-operand operator groups to the left, so its left operand is parenthesised only
            // when it binds looser than the operator, and an equal-precedence right operand is
            // parenthesised too, which keeps "a - (b - c)" intact. A "," list, which groups to the
            // right, and a postfix operator's operand take the mirrored rule.
            bool leftGrouped = IsLeftGrouped(top);
            // Example: "-" (4) with left "+" and right "-" gives "a + b - (c - d)"; postfix "is
            // null" (5) parenthesises an "and" (7) operand but not a "+" (4) one.
            RefactorOperatorChild(list, top, 0, leftGrouped ? RightHasHigherPrecedence(top, top.Exits[0]) : !RightHasHigherPrecedence(top.Exits[0], top)); //false if top.Exits[0] < top
            list.Add(new CLEXToken(ELEXToken.Operator, top.Token));
            if (top.Exits.Count > 1)
              RefactorOperatorChild(list,   top, 1, leftGrouped ? !RightHasHigherPrecedence(top.Exits[1], top) : RightHasHigherPrecedence(top, top.Exits[1]));
          }
          break;
        case EParserToken.StringConstant:
          // The ASCII encoder counts one replacement byte for a non-ASCII character while UTF-8
          // counts two or more, so "é" gives 1 against 2 and is written N'é'.
          list.Add(new CLEXToken(ELEXToken.StringConstant, (Encoding.ASCII.GetByteCount(top.Token) != Encoding.UTF8.GetByteCount(top.Token) ? "N" : "") + "'" + top.Token + "'"));
          break;
        case EParserToken.Unary:
          list.Add(new CLEXToken(ELEXToken.Operator, top.Token));
          // Negation has precedence 2, so "-(a + b)" and "-(a * b)" keep their parentheses.
          RefactorOperatorChild(list, top, 0, RightHasHigherPrecedence(top, top.Exits[0]));
          break;
      }
    }//Refactor
    /// <summary>
    /// Writes one operand inline or wrapped in a "(" Block token that holds the operand's tokens as
    /// Children.
    /// </summary>
    private void RefactorOperatorChild(List<CLEXToken> list, CParserToken top, int exit, bool doBlock)
    {
      if (doBlock)
      {
        CLEXToken    block = new CLEXToken(ELEXToken.Block, "(");
        block.Children = new List<CLEXToken>();
        Refactor(block.Children, top.Exits[exit]);
        list.Add(block);
      }
      else
        Refactor(list, top.Exits[exit]);
    }//RefactorOperatorChild
    /// <summary>
    /// Always emits the "(" block, even with no arguments, and separates arguments with ","
    /// operator tokens; arguments are never parenthesised themselves.
    /// </summary>
    private void RefactorFunctionChildren(List<CLEXToken> list, CParserToken top)
    {
      CLEXToken    block = new CLEXToken(ELEXToken.Block, "(");
        block.Children = new List<CLEXToken>();
      for(int i = 0; i < top.Exits.Count; i++)
      {
        if (i > 0)
          block.Children.Add(new CLEXToken(ELEXToken.Operator, ","));
        Refactor(block.Children, top.Exits[i]);
      }  
      list.Add(block);
    }//RefactorFunctionChildren
    /// <summary>
    /// Renames in place and returns the count. With leftName null and AttributeName, bare names
    /// equal to rightName, ignoring case, become newName; with leftName set, a qualified name whose
    /// left part matches has that part renamed (ObjectName) or its right part renamed when it
    /// matches rightName. Example: "t", "c", "d" turns "t.c = 1" into "t.d = 1" and returns 1.
    /// </summary>
    public int Replace(CParserToken top, EParseReplace replaceOperation, string leftName, string rightName, string newName)
    {
      int rt = 0;
      if (top.Type == EParserToken.AttributeName)
      {
        if (leftName == null && replaceOperation == EParseReplace.AttributeName && rightName != null)
          if (top.Token.ToLower().CompareTo(rightName.ToLower()) == 0)
          {
            top.Token = newName;
            rt++;
          }
      }
      else
        if (top.Type == EParserToken.CompositeName)
        {
          if (leftName != null)
          {
            if (top.Exits.Count > 0)
              if (top.Exits[0].Token.ToLower().CompareTo(leftName.ToLower()) == 0)
                if (replaceOperation == EParseReplace.ObjectName)
                {
                  top.Exits[0].Token = newName;
                  rt++;
                }
                else
                {
                  if (rightName != null && top.Exits.Count > 1)
                    if (top.Exits[1].Token.ToLower().CompareTo(rightName.ToLower()) == 0)
                    {
                      top.Exits[1].Token = newName;
                      rt++;
                    }
                }
          }
        }
        else
          foreach(CParserToken child in top.Exits)
          {
            // Other nodes are searched through their operands; qualified names are not searched
            // further.
            rt+= Replace(child, replaceOperation, leftName, rightName, newName);
          }
      return rt;
    }//Replace
    /// <summary>
    /// Matches as Replace does, without changing anything; with rightName null every qualified name
    /// with that left part counts, so "t.a = t.b" gives 2 for "t".
    /// </summary>
    public int Occurances(CParserToken top, string leftName, string rightName)
    {
      int rt = 0;
      if (top.Type == EParserToken.AttributeName)
      {
        if (leftName == null && rightName != null)
          if (top.Token.ToLower().CompareTo(rightName.ToLower()) == 0)
            rt++;
      }
      else
        if (top.Type == EParserToken.CompositeName)
        {
          if (leftName != null)
          {
            if (top.Exits.Count > 0)
              if (top.Exits[0].Token.ToLower().CompareTo(leftName.ToLower()) == 0)
                if (rightName == null)
                  rt++;
                else
                {
                  if (rightName != null && top.Exits.Count > 1)
                    if (top.Exits[1].Token.ToLower().CompareTo(rightName.ToLower()) == 0)
                      rt++;
                }
          }
        }
        else
          foreach(CParserToken child in top.Exits)
          {
            rt+= Occurances(child, leftName, rightName);
          }
      return rt;
    }//Occurances

    /// <summary>
    /// With namesOnly, bare and qualified names are reported left to right without entering a
    /// qualified name's parts; otherwise every node is reported after its operands (post-order),
    /// which Setup relies on to number placeholders.
    /// </summary>
    public void Traverse(CParserToken top, TraverseTreeDelegate ttCallback, bool namesOnly)
    {
      if (namesOnly)
      {
        if (top.Type == EParserToken.AttributeName || top.Type == EParserToken.CompositeName)
          ttCallback(top);
        else
          foreach(CParserToken child in top.Exits)
            Traverse(child, ttCallback, namesOnly);
      }
      else
      {
        foreach(CParserToken child in top.Exits)
          Traverse(child, ttCallback, namesOnly);
        ttCallback(top);
      }
    }//Traverse

    /// <summary>
    /// Runs both stages at once; a parse error throws from here.
    /// </summary>
    public CParser(String input)
    {
      _top = Parse(Parse(new CLEX(new CLEXInput(input)).Parse()));
    }//CParser
  }//CParser

  /// <summary>
  /// A parse tree node, created as a copy of a _known template and completed by Parse.
  /// </summary>
  public class CParserToken
  {
    EParserToken            _type;
    String                  _token;
    /// <summary>
    /// Operand count the token needs; Parse throws if Exits ends with a different count.
    /// </summary>
    int                     _nExits = 1;
    /// <summary>
    /// Larger numbers bind more loosely: 0 for names and literals, 9 for ",".
    /// </summary>
    int                     _precedence;
    /// <summary>
    /// For one-operand tokens, true when the operand follows ("not a") and false when it precedes
    /// ("a is null").
    /// </summary>
    bool                    _unaryRight = true;
    List<CParserToken>      _exits = new List<CParserToken>();
    List<CParserToken>      _children = new List<CParserToken>();

    public EParserToken Type { get { return _type; } set { _type = value; } }
    public String Token          { get { return _token; } set { _token = value; } }
    public int NumberOfExits     { get { return _nExits; } set { _nExits = value; } }
    public int Precedence        { get { return _precedence; } set { _precedence = value; } }
    public bool UnaryRight       { get { return _unaryRight; } set { _unaryRight = value; } }
    /// <summary>
    /// Operand subtrees in left-to-right order, filled by Parse(List&lt;CParserToken&gt;).
    /// </summary>
    public List<CParserToken> Exits { get { return _exits; } }
    /// <summary>
    /// Tokens inside a block's or a function call's parentheses, held until the tree is built.
    /// </summary>
    public List<CParserToken> Children { get { return _children; } }
    public override string ToString()
    {
      return (_token != null ? _token : String.Empty) + " [" + _type + "]";
    }//ToString
    public CParserToken(EParserToken type, String token, int nExits, int precedence)
    {
      _type = type;
      _token = token;
      _nExits = nExits;
      _precedence = precedence;
    }//CParserToken
    public CParserToken(EParserToken type, String token, int nExits, int precedence, bool unaryRight)
    {
      _type = type;
      _token = token;
      _nExits = nExits;
      _precedence = precedence;
      _unaryRight = unaryRight;
    }//CParserToken
    /// <summary>
    /// Copies the template's settings but not its Exits or Children, so each parsed token gets its
    /// own empty lists and the shared template is never changed.
    /// </summary>
    public CParserToken(CParserToken initUsing)
    {
      _type = initUsing.Type;
      _token = initUsing.Token;
      _nExits = initUsing._nExits;
      _precedence = initUsing.Precedence;
      _unaryRight = initUsing.UnaryRight;
    }//CParserToken
  }//CParserToken

  public enum ELEXToken
  {
    Name,
    Operator,
    Block,
    Constant,
    StringConstant,
    NumericConstant,
  }//ELEXToken

  /// <summary>
  /// Chooses what Replace renames: the left part of a qualified name, or the attribute name (bare,
  /// or the right part of a qualified name).
  /// </summary>
  public enum EParseReplace
  {
    ObjectName,
    AttributeName,
  }//EParseReplace

  public enum EParserToken
  {
    Block,
    Operator,
    FunctionName,
    AttributeName,
    StringConstant,
    NumericConstant,
    Unary,
    Enumerator,
    CompositeName,
    Constant,
  }//EParserToken
  public delegate void TraverseTreeDelegate(CParserToken token);  

  /// <summary>
  /// Holds the WHERE text, the selected columns, and the names tied to values by "=" in the WHERE
  /// clause.
  /// </summary>
  public class SQLNameValue
  {
    Dictionary<string, string> _nameValue = new Dictionary<string, string>();
    string  _where;
    List<string> _columns = new List<string>();

    public List<string>             Columns       { get {return _columns; } }
    public string                   Where         { get { return _where; } }
    public Dictionary<string,string>NameValuePairs { get { return _nameValue; } }

    /// <summary>
    /// Returns null when the parameter name is missing or unbound. Otherwise it converts through
    /// the type's TypeConverter with the invariant culture, or XML-deserialises it when the type
    /// is serializable, and throws for any other type.
    /// </summary>
    public object Val(ParameterInfo pi)
    {
      if (!_nameValue.ContainsKey(pi.Name) || _nameValue[pi.Name] == null)
        return null;
      TypeConverter convert = TypeDescriptor.GetConverter(pi.ParameterType);
      // For example, "1.5" becomes the double 1.5 under any current culture, as Setup wrote it.
      if (convert != null && convert.CanConvertFrom(typeof(string)))
        return convert.ConvertFromInvariantString(_nameValue[pi.Name]);
      else
        if (pi.ParameterType.IsSerializable)
        {
          byte[]          xml = Encoding.UTF8.GetBytes(_nameValue[pi.Name]);
          using (MemoryStream s = new MemoryStream())
          {
            s.Write(xml, 0, xml.Length);
            s.Flush();
            s.Seek(0, SeekOrigin.Begin);
            using (XmlReader reader = XmlReader.Create(s))
            {
              XmlSerializer serializer = new XmlSerializer(pi.ParameterType);
              return serializer.Deserialize(reader);
            }
          }
        }
        else
          throw new NotSupportedException("No support for converting string to " + pi.ParameterType.Name);
    }//Val

    public SQLNameValue(JSONObject statementJson)
    {
      // Takes everything after the first "WHERE", matched in any letter case, to the end of the
      // statement, across lines, so any clause after WHERE becomes part of the filter.
      Match     match = Regex.Match(statementJson.GetString("statement"), @"WHERE(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
      _where = (match.Success && match.Groups.Count >= 2 ? match.Groups[1].Value.Trim() : "");
      _columns = new List<string>();
      // Columns are the text between the first SELECT and the last FROM, split at commas and
      // whitespace: "SELECT id, name FROM t" gives id and name. Without a SELECT…FROM match the
      // group is empty, and so is the list.
      foreach(Match m in Regex.Matches(Regex.Match(statementJson.GetString("statement"), @"SELECT(.+)FROM", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value, @"[^,\s]+"))
        _columns.Add(m.Value.Trim());

      List<object>  boundParameters = new List<object>();
      // Takes each parameter object's "value" in array order; with no array the list is empty and
      // every placeholder maps to null.
      if (statementJson.OptJSONArray("parameters") != null)
        foreach(JSONObject json in statementJson.OptJSONArray("parameters"))
          boundParameters.Add(json.Get("value"));
      Setup(boundParameters);
    }//SQLNameValue
    /// <summary>
    /// Takes the WHERE text directly; Columns stays empty.
    /// </summary>
    public SQLNameValue(string where, List<object> boundParameters)
    {
      _where = where;
      Setup(boundParameters);
    }//SQLNameValue
    /// <summary>
    /// Placeholders are numbered in the order of the post-order walk, so the Nth "?" reached takes
    /// boundParameters[N], wherever it stands; a null bound value maps to null. Bound values are
    /// written with the invariant culture, as Val reads them.
    /// </summary>
    protected void Setup(List<object> boundParameters)
    {
      // Empty WHERE text leaves the map empty.
      if (!string.IsNullOrEmpty(_where))
      {
        CParser   parser = new CParser(_where);
        int       npi = 0;    //Number of Parameters, which substitute for value '?'
        if (parser != null && parser.Top != null)
          parser.Traverse(parser.Top, delegate(CParserToken cpt)
          {
            // In post-order, a "?" operand has just been counted when its "=" is reached, so npi
            // is its number. Example: "a = ? and b = ?" with 5 and "x" visits a, ? (1), = (a→"5"),
            // b, ? (2), = (b→"x").
            if (cpt.Type == EParserToken.AttributeName && cpt.Token == "?")
              npi++;
            // Each side is tried as the name with the other as its value, so "3 = a" gives a→"3"
            // and "a = b" gives a→"b" and b→"a". Only bare names qualify; a qualified t.a is
            // skipped.
            if (cpt.Type == EParserToken.Operator && cpt.Token == "=")
              for(int i = 0; i < 2; i++)
              {
                int       explicitValue = (i == 0 ? 1 : 0);

                if (cpt.Exits[i].Type == EParserToken.AttributeName && cpt.Exits[i].Token != "?")
                {
                  // The first "=" for a name wins; a later one with the same name, matched
                  // case-sensitively, is ignored.
                  if (!_nameValue.ContainsKey(cpt.Exits[i].Token))
                  {
                    _nameValue.Add(cpt.Exits[i].Token, cpt.Exits[explicitValue].Token);
                    // A "?" past the end of the bound values, or bound to null, maps to null;
                    // other values are written with the invariant culture.
                    if (cpt.Exits[explicitValue].Type == EParserToken.AttributeName && cpt.Exits[explicitValue].Token == "?")
                      _nameValue[cpt.Exits[i].Token] = npi <= boundParameters.Count && boundParameters[npi - 1] != null ? Convert.ToString(boundParameters[npi - 1], CultureInfo.InvariantCulture) : null;
                  }
                }//if
              }
          }, false);
      }
    }//Setup
  }//SQLNameValue
}//namespace
