/*
 * Parses one line of text into an expression tree over scalars and vectors, then evaluates that
 * tree against variable values the caller supplies. Analyze resets the scanner state, and
 * Expression pulls symbols one at a time from GetSymbol. GetSymbol reads characters through
 * GetChar, and the two share the fields line, position, c and symbolPosition; Expression builds
 * Node objects bottom-up and leaves the root in result. Analyze returns the distinct variable
 * names it met, and each must be a key of the dictionary later passed to FirstResult or
 * SecondResult. Both evaluators walk the same tree recursively and return double arrays, length
 * one meaning a scalar; FirstResult checks operand shapes, while SecondResult keeps only the
 * argument-range and zero-divisor checks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Keeps scanner and parser state in instance fields, so one instance handles one line at a
    /// time, and each Analyze call overwrites the previous line and tree.
    /// </summary>
    class Analyzer
    {
        /// <summary>
        /// Function names mapped to the SymType that identifies them. Keys are lowercase and
        /// GetSymbol lowercases an identifier before the lookup, so SIN and Sin match too.
        /// </summary>
        private Dictionary<string, SymType> resWord;
        /// <summary>
        /// Names of the three unit vectors, looked up before resWord, also by the lowercased
        /// identifier.
        /// </summary>
        private Dictionary<string, SymType> unitVec;
        /// <summary>
        /// Characters that form a whole symbol on their own: the operators, both kinds of bracket
        /// and the argument separator.
        /// </summary>
        private Dictionary<char, SymType> resChar;
        /// <summary>
        /// Root of the tree built by the last Analyze call. It is null before the first call, and
        /// both evaluators dereference it.
        /// </summary>
        private Node result;
        /// <summary>
        /// Functions whose parentheses hold two arguments separated by ';'. Every other function
        /// takes exactly one argument.
        /// </summary>
        private List<SymType> semiclnFunctions;

        /// <summary>
        /// Text being scanned; GetChar reads it one character at a time.
        /// </summary>
        private string line;
        /// <summary>
        /// Index of the next character GetChar will read, not of the one already held in c.
        /// </summary>
        private int position;

        /// <summary>
        /// Index in line of the character now held in c, which GetSymbol records as the start
        /// position of the symbol it returns.
        /// </summary>
        private int symbolPosition;
        /// <summary>
        /// One-character lookahead shared by GetSymbol and GetChar; '\0' means the end of line was
        /// reached.
        /// </summary>
        private char c;

        //****************************************
        // PUBLIC
        //****************************************

        public Analyzer()
        {
            // These tables drive GetSymbol's classification and Expression's choice of argument
            // count. A new function needs an entry here, a SymType member and a branch in both
            // FirstResult and SecondResult; without those branches, the final else in each
            // evaluator computes floor for it.
            resWord = new Dictionary<string, SymType>();
            resWord.Add("pow", SymType.POW);
            resWord.Add("log", SymType.LOG);
            resWord.Add("exp", SymType.EXP);
            resWord.Add("ln", SymType.LN);
            resWord.Add("sqrt", SymType.SQRT);
            resWord.Add("sin", SymType.SIN);
            resWord.Add("cos", SymType.COS);
            resWord.Add("tan", SymType.TAN);
            resWord.Add("smul", SymType.SMUL);
            resWord.Add("asin", SymType.ASIN);
            resWord.Add("acos", SymType.ACOS);
            resWord.Add("atan", SymType.ATAN);
            resWord.Add("vmul", SymType.VMUL);
            resWord.Add("sinh", SymType.SINH);
            resWord.Add("cosh", SymType.COSH);
            resWord.Add("tanh", SymType.TANH);
            resWord.Add("abs", SymType.ABS);
            resWord.Add("norm", SymType.NORM);
            resWord.Add("ceil", SymType.CEIL);
            resWord.Add("floor", SymType.FLOOR);

            unitVec = new Dictionary<string, SymType>();
            unitVec.Add("ivec", SymType.IVEC);
            unitVec.Add("jvec", SymType.JVEC);
            unitVec.Add("kvec", SymType.KVEC);

            resChar = new Dictionary<char, SymType>();
            resChar.Add('+', SymType.ADD);
            resChar.Add('-', SymType.SUB);
            resChar.Add('*', SymType.MUL);
            resChar.Add('/', SymType.DIV);
            resChar.Add('%', SymType.MOD);
            resChar.Add('(', SymType.LPAR1);
            resChar.Add(')', SymType.PPAR1);
            resChar.Add('[', SymType.LPAR2);
            resChar.Add(']', SymType.PPAR2);
            resChar.Add(';', SymType.SEMICLN);


            semiclnFunctions = new List<SymType>();
            semiclnFunctions.Add(SymType.POW);
            semiclnFunctions.Add(SymType.LOG);
            semiclnFunctions.Add(SymType.SMUL);
            semiclnFunctions.Add(SymType.VMUL);
        }

        /// <summary>
        /// Parses the whole line into result and returns the variable names it met, each once, in
        /// order of first appearance; for "x + y*x" the list is x, y. A syntax error surfaces as an
        /// Exception whose message carries the character index. result may then hold a partly built
        /// tree, so evaluate only after Analyze has returned normally.
        /// </summary>
        public List<string> Analyze(string line)
        {
            this.line = line;
            position = 0;
            // c starts as a control character rather than '\0', so GetSymbol's whitespace loop
            // runs and reads the first character of line. An empty or all-blank line yields NULL
            // as its first symbol, and Expression then throws "Unexpected symbol".
            c = (char)1;

            Symbol sym = null;
            // Cleared first, so if the very first symbol fails, result is null rather than the
            // previous line's tree.
            result = null;
            List<string> variables = new List<string>();
            // The top level ends only at NULL, the end of input, so a stray ')' or ']' there is
            // rejected. The first true allows a leading sign and the second allows variable names.
            Expression(new SymTypes(SymType.NULL), ref sym, ref result, true, true, variables);

            return variables;
        }

        /// <summary>
        /// Evaluates the last parsed tree with full shape checks; a missing variable name makes the
        /// dictionary lookup throw. For a bare number or a bare unindexed variable, the returned
        /// array is the one held by the tree or by variables, not a copy. Writing into it therefore
        /// changes later results.
        /// </summary>
        public double[] FirstResult(Dictionary<string, double[]> variables)
        {
            return result.FirstResult(variables);
        }

        /// <summary>
        /// For variable values on which FirstResult returns normally, this yields the same numbers.
        /// On other shapes it does not report the mismatch; for example, two vectors multiplied
        /// give a single 0 instead of an error.
        /// </summary>
        public double[] SecondResult(Dictionary<string, double[]> variables)
        {
            return result.SecondResult(variables);
        }

        //****************************************
        // PRIVATE
        //****************************************


        #region ANALYZE

        private void Expression(SymTypes endSym, ref Symbol op, ref Node node, bool unar, bool variable, List<string> variables)
        {
            // Parses one operand, then every following binary operator until the current symbol is
            // in endSym, writing the subtree into node and the stopping symbol into op. Precedence
            // comes from the end sets passed down: the right side of + or - stops at the next + or
            // -, and the right side of *, / or % stops at any of the five operators. The loop then
            // continues with that symbol, so both levels group left to right. Example "a-b*c+d":
            // a, then SUB reads b*c and stops at +, giving SUB(a, MUL(b,c)), then ADD attaches d.
            Symbol sym = GetSymbol();

            // A number's Data is already a one-element double array, which the node keeps as its
            // value.
            if (sym == SymType.NUMBER)
            {
                node = new Node(sym.Data, SymType.NUMBER, sym.Position);
                // op now holds the symbol after the number, which the operator loop below
                // inspects.
                op = GetSymbol();
            }
            else if (sym == SymType.VARIABLE)
            {
                // variable is false only inside an index bracket, so "x[i]" is rejected while
                // "x[2]" or "x[1+1]" is accepted.
                if(!variable)
                {
                    throw new Exception("A variable can not be here! Position: " + sym.Position + ".");
                }

                node = new Node(sym.Data, SymType.VARIABLE, sym.Position);
                // Names are recorded once each, in order of first appearance, including names that
                // carry an index.
                if (!variables.Contains((string)sym.Data)) 
                {
                    variables.Add((string)sym.Data);
                }
                op = GetSymbol();
                
                // A '[' right after a name starts an index expression that runs up to ']'. It is
                // stored as the node's Left, and evaluation uses it as a zero-based position.
                if(op == SymType.LPAR2)
                {
                    // expression in variable
                    Symbol opx = null;
                    Node nodex = null;
                    Expression(new SymTypes(SymType.PPAR2), ref opx, ref nodex, true, false, variables);

                    node.Left = nodex;

                    // After ']', the next symbol becomes op, the operator that follows the indexed
                    // variable.
                    op = GetSymbol();
                }
            }
            else if (sym == SymType.IVEC || sym == SymType.JVEC || sym == SymType.KVEC)
            {
                // Unit vectors carry no data; their values are produced at evaluation time.
                node = new Node(null, sym.Type, sym.Position);
                op = GetSymbol();
            }
            else if (sym == SymType.ADD || sym == SymType.SUB)
            {
                // A sign is allowed at the start, after '(', '[' or ';', and after *, / or %. It
                // is not allowed directly after + or -, because those recursive calls pass false:
                // "2+-3" throws while "2*-3" parses.
                if (!unar)
                {
                    if (sym == SymType.ADD)
                        throw new Exception("Unexpected operator +! Position: " + sym.Position + ".");
                    else
                        throw new Exception("Unexpected operator -! Position: " + sym.Position + ".");
                }

                Node nodex = null;
                // The signed operand extends up to the next + or - or an end symbol, so "-a*b"
                // becomes the negation of a*b. op receives the symbol that stopped it, for the
                // loop below.
                Expression(new SymTypes(endSym) + SymType.ADD + SymType.SUB, ref op, ref nodex, false, variable, variables);

                // Unary minus is a SUB node with no Left, which both evaluators treat as negation;
                // unary plus adds no node.
                if (sym == SymType.SUB)
                {
                    node = new Node(null, SymType.SUB, sym.Position);
                    node.Right = nodex;
                }
                else
                {
                    node = nodex;
                }
            }
            else if (sym == SymType.LPAR1)
            {
                Symbol opx = null;
                // The inner expression must end at ')'. If the line ends first, the NULL symbol is
                // not in its end set and the operator loop throws. opx only absorbs the ')', and
                // the symbol after it is read next.
                Expression(new SymTypes(SymType.PPAR1), ref opx, ref node, true, variable, variables);

                op = GetSymbol();
            }
            else if (sym == SymType.FUNCTION)
            {
                // A function name must be followed directly by '('; the error reports the name's
                // position.
                if (GetSymbol() != SymType.LPAR1)
                    throw new Exception("Symbol ( expected! Position: " + sym.Position + ".");

                Symbol opx = null;
                Node nodex = null;
                Node node2 = null;

                // sym.Data holds the function's own SymType from resWord, which selects between
                // one and two arguments.
                if (semiclnFunctions.Contains((SymType)sym.Data))
                {
                    // The first argument ends at ';' and the second at ')'; for "pow(2;3)", Left
                    // is 2 and Right is 3. A ';' in a one-argument function, or a ')' before the
                    // ';' here, stops the scan at a symbol outside the end set, which throws.
                    Expression(new SymTypes(SymType.SEMICLN), ref opx, ref nodex, true, variable, variables);
                    // node2 keeps the first argument, because the second call writes its own tree
                    // into nodex.
                    node2 = nodex;

                    Expression(new SymTypes(SymType.PPAR1), ref opx, ref nodex, true, variable, variables);

                    node = new Node(sym.Data, SymType.FUNCTION, sym.Position);
                    node.Left = node2;
                    node.Right = nodex;
                }
                else
                {
                    Expression(new SymTypes(SymType.PPAR1), ref opx, ref nodex, true, variable, variables);
                    node = new Node(sym.Data, SymType.FUNCTION, sym.Position);
                    node.Left = nodex;
                }
                // op is the symbol after ')', the first candidate operator after the call.
                op = GetSymbol();
            }
            else
            {
                // UNKNOWN symbols, NULL where an operand is needed, closing brackets, ';', and *,
                // / or % in operand position all land here.
                throw new Exception("Unexpected symbol! Position: " + sym.Position + ".");
            }

            // SymTypes != SymType is true while the symbol is not in the set. The loop therefore
            // runs until an end symbol is current, and that symbol stays in op for the caller.
            while (endSym != op.Type)
            {
                Node nodex = null;

                // Each case creates the operator node first, so its position is that of the
                // operator, then parses the right operand; the right operand's stopping symbol
                // overwrites op for the next iteration.
                switch (op.Type)
                {
                    case SymType.ADD:
                        {
                            Node n2 = new Node(null, SymType.ADD, op.Position);
                            // The right operand of + stops at the next + or -, and unar is false,
                            // so "a+-b" is rejected.
                            Expression(new SymTypes(endSym) + SymType.ADD + SymType.SUB, ref op, ref nodex, false, variable, variables);
                            n2.Left = node;
                            n2.Right = nodex;
                            node = n2;
                            break;
                        }
                    case SymType.SUB:
                        {
                            Node n2 = new Node(null, SymType.SUB, op.Position);
                            Expression(new SymTypes(endSym) + SymType.ADD + SymType.SUB, ref op, ref nodex, false, variable, variables);
                            n2.Left = node;
                            n2.Right = nodex;
                            node = n2;
                            break;
                        }
                    case SymType.MUL:
                        {
                            Node n2 = new Node(null, SymType.MUL, op.Position);
                            // The right operand of * is a single operand, because it stops at any
                            // of the five operators, so "a*b*c" becomes MUL(MUL(a,b),c). unar is
                            // true, so in "a*-b*c" the minus negates b alone.
                            Expression(new SymTypes(endSym) + SymType.ADD + SymType.SUB + SymType.MUL + SymType.DIV + SymType.MOD, ref op, ref nodex, true, variable, variables);
                            n2.Left = node;
                            n2.Right = nodex;
                            node = n2;
                            break;
                        }
                    case SymType.DIV:
                        {
                            Node n2 = new Node(null, SymType.DIV, op.Position);
                            // Same grouping as multiplication: "a/b/c" is (a/b)/c.
                            Expression(new SymTypes(endSym) + SymType.ADD + SymType.SUB + SymType.MUL + SymType.DIV + SymType.MOD, ref op, ref nodex, true, variable, variables);
                            n2.Left = node;
                            n2.Right = nodex;
                            node = n2;
                            break;
                        }
                    case SymType.MOD:
                        {
                            Node n2 = new Node(null, SymType.MOD, op.Position);
                            // Same grouping as multiplication and division.
                            Expression(new SymTypes(endSym) + SymType.ADD + SymType.SUB + SymType.MUL + SymType.DIV + SymType.MOD, ref op, ref nodex, true, variable, variables);
                            n2.Left = node;
                            n2.Right = nodex;
                            node = n2;
                            break;
                        }
                    default:
                        // Any other symbol where an operator is expected fails here, for example
                        // the second number in "2 3", the '(' in "2(3)" or a ')' at top level.
                        throw new Exception("Unexpected symbol! Position: " + op.Position + ".");
                }
            }
        }

        /// <summary>
        /// Scans the next symbol starting at c, leaves c on the first character after it, and tags
        /// the symbol with the index where it began. Identifiers start with a letter and continue
        /// with letters or digits, and numbers are digits with at most one separator. Any other
        /// character is either a resChar symbol or UNKNOWN. End of line gives NULL, and because c
        /// stays '\0', every later call gives NULL again.
        /// </summary>
        private Symbol GetSymbol()
        {
            Symbol sym = null;

            // pos gets the index of the character that follows the symbol; it stays -1 only for
            // NULL, where no character is consumed.
            int pos = -1;

            // white space
            while (this.c <= ' ' && this.c != '\0')
                this.symbolPosition = this.GetChar();

            // A number may start with its separator: ".5" and ",5" both read as 0.5. Either '.' or
            // ',' is accepted, and is always replaced by '.'.
            if (c == '.' || c == ',')
            {
                string text = "";
                // The digits are joined with '.', the decimal point of Globals.nfi.
                text += '.';
                pos = this.GetChar();
                while (Char.IsDigit(this.c))
                {
                    text += this.c;
                    pos = this.GetChar();
                }

                try
                {
                    // A parse failure yields an UNKNOWN symbol rather than an exception, so
                    // Expression later reports it as an unexpected symbol at this position.
                    double num = double.Parse(text, Globals.nfi);
                    sym = new Symbol(new double[] { num }, SymType.NUMBER, this.symbolPosition);
                }
                catch (Exception)
                {
                    sym = new Symbol(null, SymType.UNKNOWN, this.symbolPosition);
                }
            }
            else if (Char.IsDigit(this.c))
            {
                // Reads the integer part. For "1e5", scanning stops at 'e', so the number 1 is
                // followed by a variable named e5, and Expression throws there.
                string text = "";
                do
                {
                    text += this.c;
                    pos = this.GetChar();
                }
                while (Char.IsDigit(this.c));

                // At most one separator is taken. In "1.2.3", the second '.' starts a new number
                // 0.3, which Expression rejects because an operator is expected there.
                if (c == '.' || c == ',')
                {
                    text += '.';
                    pos = this.GetChar();
                    while (Char.IsDigit(this.c))
                    {
                        text += this.c;
                        pos = this.GetChar();
                    }
                }

                try
                {
                    // As above, a failed parse becomes UNKNOWN instead of throwing here.
                    double num = double.Parse(text, Globals.nfi);
                    sym = new Symbol(new double[] { num }, SymType.NUMBER, this.symbolPosition);
                }
                catch (Exception)
                {
                    sym = new Symbol(null, SymType.UNKNOWN, this.symbolPosition);
                }
            }
            else if (Char.IsLetter(this.c))
            {
                // Both tests are Char methods, so non-ASCII letters count too, while '_' is not a
                // letter: "a_b" scans as a, UNKNOWN, b.
                string text = "";
                do
                {
                    text += this.c;
                    pos = this.GetChar();
                }
                while (Char.IsLetterOrDigit(this.c));

                // Unit vector names are checked first, then function names, and anything else is a
                // variable that keeps its original case. So X and x are different variables, while
                // SIN and sin are the same function.
                if (unitVec.ContainsKey(text.ToLower()))
                {
                    sym = new Symbol(null, unitVec[text.ToLower()], this.symbolPosition);
                }
                else if (resWord.ContainsKey(text.ToLower()))
                {
                    // The function's SymType goes into Data and the symbol type is FUNCTION, which
                    // is what Expression tests.
                    sym = new Symbol(resWord[text.ToLower()], SymType.FUNCTION, this.symbolPosition);
                }
                else
                {
                    sym = new Symbol(text, SymType.VARIABLE, this.symbolPosition);
                }
            }
            else if (resChar.ContainsKey(this.c))
            {
                // Single-character symbols consume their character here, unlike identifiers and
                // numbers, whose loops have already stopped on the next character.
                sym = new Symbol(null, resChar[this.c], this.symbolPosition);
                pos = this.GetChar();
            }
            else if (this.c == '\0')
            {
                // End of line: no character is consumed, so pos stays -1.
                sym = new Symbol(null, SymType.NULL, this.symbolPosition);
            }
            else
            {
                // An unrecognized character is consumed so scanning can move past it; Expression
                // rejects UNKNOWN wherever it appears.
                sym = new Symbol(null, SymType.UNKNOWN, this.symbolPosition);
                pos = this.GetChar();
            }

            // symbolPosition now points at c, the start of the next symbol unless the next call's
            // whitespace loop moves it forward.
            symbolPosition = pos;
            return sym;
        }

        /// <summary>
        /// Advances one character, storing it in c and returning its index. Past the end it stores
        /// '\0' and returns line.Length without moving position. For "ab", calls return 0 ('a'),
        /// then 1 ('b'), then 2 ('\0') on every further call.
        /// </summary>
        private int GetChar()
        {
            if (this.position < this.line.Length)
            {
                this.c = this.line[this.position++];
                return this.position - 1;
            }
            else
            {
                this.c = '\0';
                return this.position;
            }
        }

        #endregion

        /// <summary>
        /// Signatures for the Math methods passed to the evaluation helpers. Math.Log converts to
        /// the one-argument form for ln, and to the two-argument form, value then base, for log.
        /// </summary>
        private delegate double FunctionOneScalar(double value);
        private delegate double FunctionTwoScalars(double value1, double value2);

        /// <summary>
        /// A set of SymType values stored as one bit per enum member, indexed by the member's
        /// integer value. It relies on SymType keeping its default consecutive values starting at
        /// 0. Expression uses it for the sets of symbols that end an expression.
        /// </summary>
        private class SymTypes
        {
            private BitArray symSet;

            /// <summary>
            /// Builds a set holding exactly the given types; new SymTypes(SymType.NULL) is the set
            /// {NULL}.
            /// </summary>
            public SymTypes(params SymType[] types)
            {
                symSet = new BitArray(Enum.GetValues(typeof(SymType)).Length, false);
                for (int i = 0; i < types.Length; i++)
                {
                    symSet.Set((int)types[i], true);
                }
            }

            /// <summary>
            /// Copies another set, so later + calls on the copy leave the original untouched.
            /// Expression depends on this, because operator + changes its left operand in place. A
            /// null source gives an empty set.
            /// </summary>
            public SymTypes(SymTypes types)
            {
                if (types == null)
                {
                    symSet = new BitArray(Enum.GetValues(typeof(SymType)).Length, false);
                }
                else
                {
                    symSet = new BitArray(types.symSet);
                }
            }

            /// <summary>
            /// Adds type to the set in place and returns the same object, which lets additions
            /// chain as in copy + ADD + SUB.
            /// </summary>
            public static SymTypes operator +(SymTypes types, SymType type)
            {
                if (types == null)
                    return null;

                types.symSet.Set((int)type, true);
                return types;
            }

            /// <summary>
            /// Removes type in place; returns null for a null set.
            /// </summary>
            public static SymTypes operator -(SymTypes types, SymType type)
            {
                if (types == null)
                    return null;

                types.symSet.Set((int)type, false);
                return types;
            }

            /// <summary>
            /// A membership test, not equality: true when type is in the set, false for a null set.
            /// For {NULL, ADD, SUB}, == SymType.SUB is true.
            /// </summary>
            public static bool operator ==(SymTypes types, SymType type)
            {
                if (types == null)
                    return false;

                return types.symSet.Get((int)type);
            }

            /// <summary>
            /// Negated membership; true for a null set.
            /// </summary>
            public static bool operator !=(SymTypes types, SymType type)
            {
                if (types == null)
                    return true;

                return !types.symSet.Get((int)type);
            }

            /// <summary>
            /// No user-defined == takes two SymTypes or null, so both branches end in reference
            /// comparison, and Equals is true only for the same instance.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (this == null || obj == null || !(obj is SymTypes))
                    return base.Equals(obj);
                else
                    return this == (SymTypes)obj;
            }

            /// <summary>
            /// Matches the reference identity that Equals uses.
            /// </summary>
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// One scanned token. Data is a one-element double array for NUMBER, the name string for
        /// VARIABLE, the function's SymType for FUNCTION, and null for all other types. Position is
        /// the index in the line where the token starts.
        /// </summary>
        private class Symbol
        {
            private object data;
            private SymType type;
            private int position;

            public Symbol(object data, SymType type, int position)
            {
                this.data = data;
                this.type = type;
                this.position = position;
            }

            public object Data
            {
                get
                {
                    return this.data;
                }

                set
                {
                    this.data = value;
                }
            }

            public SymType Type
            {
                get
                {
                    return this.type;
                }

                set
                {
                    this.type = value;
                }
            }

            public int Position
            {
                get
                {
                    return this.position;
                }

                set
                {
                    this.position = value;
                }
            }

            /// <summary>
            /// Compares the token's Type, which lets code write sym == SymType.NUMBER; sym must not
            /// be null.
            /// </summary>
            public static bool operator ==(Symbol sym, SymType symType)
            {
                return sym.Type == symType;
            }

            public static bool operator !=(Symbol sym, SymType symType)
            {
                return sym.Type != symType;
            }

            /// <summary>
            /// As in SymTypes, both branches end in reference comparison, so only the same instance
            /// is equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (this == null || obj == null || !(obj is Symbol))
                    return base.Equals(obj);
                else
                    return this == (Symbol)obj;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Serves three roles: token types from GetSymbol, node types in the tree, and, for POW
        /// through FLOOR, the function identity stored in the data of a FUNCTION symbol or node.
        /// Members take the implicit values 0, 1, 2 and so on, which SymTypes uses as bit indexes.
        /// </summary>
        private enum SymType
        {
            NUMBER, VARIABLE, FUNCTION, ADD, SUB, MUL, DIV, MOD, POW, LOG, EXP, LN, SQRT,
            SIN, COS, TAN, SMUL, ASIN, ACOS, ATAN, VMUL, SINH, COSH, TANH, ABS, NORM, CEIL,
            FLOOR, LPAR1, PPAR1, LPAR2, PPAR2, SEMICLN, IVEC, JVEC, KVEC, UNKNOWN, NULL
        }

        /// <summary>
        /// Tree node for one operand, operator or function call, with the start position of its
        /// token for error messages. Left holds an indexed variable's index expression, the left
        /// operand of a binary operator, or a function's first or only argument. Right holds the
        /// right operand, the operand of unary minus, or a second argument.
        /// </summary>
        private class Node
        {
            private Node left;
            private Node right;
            private object data;
            private SymType type;
            private int position;

            public Node(object data, SymType type, int position)
            {
                this.data = data;
                this.type = type;
                this.position = position;
            }

            public Node Left
            {
                get
                {
                    return this.left;
                }

                set
                {
                    this.left = value;
                }
            }

            public Node Right
            {
                get
                {
                    return this.right;
                }

                set
                {
                    this.right = value;
                }
            }

            /// <summary>
            /// Evaluates this subtree recursively, always the left child before the right, so the
            /// first error met in that order is the one thrown. + and - need equal lengths and work
            /// element by element, while * and / scale a vector by a scalar. Functions other than
            /// smul, vmul and norm accept scalars only.
            /// </summary>
            public double[] FirstResult(Dictionary<string, double[]> variables)
            {
                #region typy
                if (this.type == SymType.NUMBER)
                {
                    return (double[])this.data;
                }
                else if (this.type == SymType.VARIABLE)
                {
                    if (this.left == null)
                    {
                        // A plain variable returns the caller's own array from the dictionary.
                        return variables[this.data.ToString()];
                    }
                    else
                    {
                        // Indexing needs a vector variable, a whole-number scalar index and a
                        // zero-based position inside the vector. With x = [4, 5, 6], x[1] gives
                        // [5], x[1.5] and x[3] throw, and indexing a scalar variable throws.
                        if (variables[this.data.ToString()].Length == 1)
                        {
                            throw new Exception("Variable " + this.data.ToString() + " is not a vector! Position: " + this.position + ".");
                        }
                        // The index subtree holds no variables, since Expression rejects them
                        // inside brackets, so its value depends only on constants.
                        double[] result = this.left.FirstResult(variables);
                        if (result.Length != 1)
                        {
                            throw new Exception("Position in a vector must be a scalar! Position: " + this.position + ".");
                        }
                        if (Math.Floor(result[0]) != result[0])
                        {
                            throw new Exception("Position in a vector must be an integer! Position: " + this.position + ".");
                        }
                        int pos = (int)Math.Floor(result[0]);
                        if (pos >= 0 && pos < variables[this.data.ToString()].Length)
                        {
                            // A new one-element array, so the caller's vector is not handed out.
                            return new double[] { variables[this.data.ToString()][pos] };
                        }
                        else
                        {
                            throw new Exception("Position in a vector is out of bounds! Position: " + this.position + ".");
                        }
                    }
                }
                else if (this.type == SymType.IVEC)
                {
                    // Unit vectors are new three-element arrays on each call, so a caller writing
                    // into the result does not affect later evaluations.
                    return new double[] { 1, 0, 0 };
                }
                else if (this.type == SymType.JVEC)
                {
                    return new double[] { 0, 1, 0 };
                }
                else if (this.type == SymType.KVEC)
                {
                    return new double[] { 0, 0, 1 };
                }
                #endregion
                #region operace
                else if (this.type == SymType.ADD)
                {
                    double[] l = this.left.FirstResult(variables);
                    double[] r = this.right.FirstResult(variables);

                    // Vectors add element by element, and a scalar plus a vector has unequal
                    // lengths and is rejected: [1,2] + [3,4] gives [4,6], while 1 + ivec throws.
                    if (l.Length == r.Length)
                    {
                        double[] result = new double[l.Length];
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = l[i] + r[i];
                        }

                        return result;
                    }
                    else
                    {
                        throw new Exception("Addition of incompatible types! Position: " + this.position + ".");
                    }

                }
                else if (this.type == SymType.SUB)
                {
                    // A SUB node without Left comes from a unary minus and negates each element:
                    // -[1,2] gives [-1,-2].
                    if (this.left != null)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] r = this.right.FirstResult(variables);

                        if (l.Length == r.Length)
                        {
                            double[] result = new double[l.Length];
                            for (int i = 0; i < result.Length; i++)
                            {
                                result[i] = l[i] - r[i];
                            }

                            return result;
                        }
                        else
                        {
                            throw new Exception("Substraction of incompatible types! Position: " + this.position + ".");
                        }
                    }
                    else
                    {
                        double[] r = this.right.FirstResult(variables);

                        double[] result = new double[r.Length];
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = -r[i];
                        }

                        return result;
                    }

                }
                else if (this.type == SymType.MUL)
                {
                    double[] l = this.left.FirstResult(variables);
                    double[] r = this.right.FirstResult(variables);

                    // A scalar on either side scales the other operand: 2 * ivec and ivec * 2 both
                    // give [2,0,0]. Two scalars take this first branch and multiply normally. Dot
                    // and cross products go through smul and vmul instead.
                    if (l.Length == 1)
                    {
                        double[] result = new double[r.Length];
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = l[0] * r[i];
                        }

                        return result;
                    }
                    else if (r.Length == 1)
                    {
                        double[] result = new double[l.Length];
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = l[i] * r[0];
                        }

                        return result;
                    }
                    else
                    {
                        // defaultne se tu vyhodi assert
                        throw new Exception("Multiplication of vectors! Position: " + this.position + ".");
                    }
                }
                else if (this.type == SymType.DIV)
                {
                    // na pravo smi byt pouze skalar

                    double[] l = this.left.FirstResult(variables);
                    double[] r = this.right.FirstResult(variables);

                    // Only the divisor must be a scalar; the dividend may be a vector, divided
                    // element by element. A zero divisor throws, and -0 counts as zero because it
                    // compares equal to 0.
                    if (r.Length == 1)
                    {
                        if (r[0] != 0)
                        {
                            double[] result = new double[l.Length];
                            for (int i = 0; i < result.Length; i++)
                            {
                                result[i] = l[i] / r[0];
                            }

                            return result;
                        }
                        else
                        {
                            throw new Exception("Division by zero! Position: " + this.position + ".");
                        }
                    }
                    else
                    {
                        // defaultne se tu vyhodi assert
                        throw new Exception("Division of vectors! Position: " + this.position + ".");
                    }
                }
                else if (this.type == SymType.MOD)
                {
                    // na pravo smi byt pouze skalar

                    double[] l = this.left.FirstResult(variables);
                    double[] r = this.right.FirstResult(variables);

                    // C# % on doubles keeps the dividend's sign: -7 % 3 gives -1 and 7.5 % 2 gives
                    // 1.5. The same scalar-divisor and zero rules as division apply.
                    if (r.Length == 1)
                    {
                        if (r[0] != 0)
                        {
                            double[] result = new double[l.Length];
                            for (int i = 0; i < result.Length; i++)
                            {
                                result[i] = l[i] % r[0];
                            }

                            return result;
                        }
                        else
                        {
                            throw new Exception("Modulo by zero! Position: " + this.position + ".");
                        }
                    }
                    else
                    {
                        // defaultne se tu vyhodi assert
                        throw new Exception("Modulo of vectors! Position: " + this.position + ".");
                    }
                }
                #endregion
                else
                {
                    #region funkce
                    // Every remaining node type is FUNCTION, whose data is the function's SymType.
                    // The chain ends in an else that computes floor, so any function not matched
                    // above falls there.
                    SymType function = (SymType)this.data;

                    if (function == SymType.POW)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] r = this.right.FirstResult(variables);
                        // result starts as l only to give the ref parameter a value; the helper
                        // either replaces it with a new one-element array or throws.
                        double[] result = l;

                        // The condition reads element 0 of each argument before the helper checks
                        // that both are scalars. It rejects a zero base with a negative exponent,
                        // and a negative base with a nonzero exponent strictly between -1 and 1.
                        // pow(2;3) gives 8, while pow(0;-1) and pow(-8;0.5) throw.
                        FirstTwoScalarsCondition(
                            l, r, ref result,
                            !((l[0] == 0 && r[0] < 0) || (l[0] < 0 && r[0] > 0 && r[0] < 1) || (l[0] < 0 && r[0] > -1 && r[0] < 0)),
                            "Power of  vectors! Position: " + this.position + ".",
                            "Power has some invalid arguments! Position: " + this.position + ".",
                            Math.Pow
                        );

                        return result;
                    }
                    else if (function == SymType.LOG)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] r = this.right.FirstResult(variables);
                        double[] result = l;

                        // The arguments are passed swapped, so Math.Log gets the second argument
                        // as the value and the first as the base: log(2;8) calls Math.Log(8, 2)
                        // and gives 3. The condition needs a positive base other than 1 and a
                        // positive value, so log(1;5) and log(2;0) throw.
                        FirstTwoScalarsCondition(
                            r, l, ref result,
                            !(l[0] <= 0 || l[0] == 1 || r[0] <= 0),
                            "Logarithm of  vectors! Position: " + this.position + ".",
                            "Logarithm has some invalid arguments! Position: " + this.position + ".",
                            Math.Log
                        );

                        return result;
                    }
                    else if (function == SymType.EXP)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        FirstOneScalar(
                            l, ref result,
                            "Exponent of a vector! Position: " + this.position + ".",
                            Math.Exp
                        );

                        return result;
                    }
                    else if (function == SymType.LN)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        // ln needs a positive scalar, so ln(0) throws rather than returning
                        // negative infinity.
                        FirstOneScalarCondition(
                            l, ref result,
                            l[0] > 0,
                            "Natural logarithm of a vector! Position: " + this.position + ".",
                            "Argument of a natural logarithm must be > 0! Position: " + this.position + ".",
                            Math.Log
                        );

                        return result;
                    }
                    else if (function == SymType.SQRT)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        // sqrt(4) gives 2; a negative argument throws instead of producing NaN.
                        FirstOneScalarCondition(
                            l, ref result,
                            l[0] >= 0,
                            "Radix of a vector! Position: " + this.position + ".",
                            "Argument of a radix must be >= 0! Position: " + this.position + ".",
                            Math.Sqrt
                        );

                        return result;
                    }
                    else if (function == SymType.SIN)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        // The trigonometric functions take the argument in radians, as Math.Sin
                        // does.
                        FirstOneScalar(
                            l, ref result,
                            "Sinus of a vector! Position: " + this.position + ".",
                            Math.Sin
                        );

                        return result;
                    }
                    else if (function == SymType.COS)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        FirstOneScalar(
                            l, ref result,
                            "Cosinus of a vector! Position: " + this.position + ".",
                            Math.Cos
                        );

                        return result;
                    }
                    else if (function == SymType.TAN)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        FirstOneScalar(
                            l, ref result,
                            "Tangenc of a vector! Position: " + this.position + ".",
                            Math.Tan
                        );

                        return result;
                    }
                    else if (function == SymType.SMUL)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] r = this.right.FirstResult(variables);

                        // Dot product of two vectors of equal length greater than one: smul(ivec;
                        // ivec) gives [1], and with a = [1,2] and b = [3,4], smul(a;b) gives [11].
                        // Two scalars are rejected.
                        if (l.Length == r.Length && l.Length != 1)
                        {
                            // The new array starts at 0, which the loop accumulates into.
                            double[] result = new double[1];
                            for (int i = 0; i < l.Length; i++)
                            {
                                result[0] += l[i] * r[i];
                            }

                            return result;
                        }
                        else
                        {
                            // defaultne se tu vyhodi assert
                            throw new Exception("Scalar multiplication of scalars or incompatible types! Position: " + this.position + ".");
                        }
                    }
                    else if (function == SymType.ASIN)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        // asin and acos need an argument in [-1, 1], so asin(1) gives about 1.5708
                        // while asin(1.01) throws.
                        FirstOneScalarCondition(
                            l, ref result,
                            l[0] >= -1 && l[0] <= 1,
                            "Arcus sinus of a vector! Position: " + this.position + ".",
                            "Argument of an arcus sinus must be >= -1 and <= 1! Position: " + this.position + ".",
                            Math.Asin
                        );

                        return result;
                    }
                    else if (function == SymType.ACOS)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        FirstOneScalarCondition(
                            l, ref result,
                            l[0] >= -1 && l[0] <= 1,
                            "Arcus cosinus of a vector! Position: " + this.position + ".",
                            "Argument of an arcus cosinus must be >= -1 and <= 1! Position: " + this.position + ".",
                            Math.Acos
                        );

                        return result;
                    }
                    else if (function == SymType.ATAN)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        FirstOneScalar(
                            l, ref result,
                            "Arcus tangenc of a vector! Position: " + this.position + ".",
                            Math.Atan
                        );

                        return result;
                    }
                    else if (function == SymType.VMUL)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] r = this.right.FirstResult(variables);

                        // Cross product, defined only for two three-element vectors: vmul(ivec;
                        // jvec) gives [0,0,1], since result[2] = 1*1 - 0*0 and the other
                        // components are 0.
                        if (l.Length == r.Length && l.Length == 3)
                        {
                            double[] result = new double[l.Length];
                            result[0] = l[1] * r[2] - l[2] * r[1];
                            result[1] = l[2] * r[0] - l[0] * r[2];
                            result[2] = l[0] * r[1] - l[1] * r[0];

                            return result;
                        }
                        else
                        {
                            // defaultne se tu vyhodi assert
                            throw new Exception("Vector multiplication of scalars or incompatible types! Position: " + this.position + ".");
                        }
                    }
                    else if (function == SymType.SINH)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        FirstOneScalar(
                            l, ref result,
                            "Hyperbolic sinus of a vector! Position: " + this.position + ".",
                            Math.Sinh
                        );

                        return result;
                    }
                    else if (function == SymType.COSH)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        FirstOneScalar(
                            l, ref result,
                            "Hyperbolic cosinus of a vector! Position: " + this.position + ".",
                            Math.Cosh
                        );

                        return result;
                    }
                    else if (function == SymType.TANH)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        FirstOneScalar(
                            l, ref result,
                            "Hyperbolic tangenc of a vector! Position: " + this.position + ".",
                            Math.Tanh
                        );

                        return result;
                    }
                    else if (function == SymType.ABS)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        // abs accepts scalars only; a vector's length comes from norm.
                        FirstOneScalar(
                            l, ref result,
                            "Absolute value of a vector! Position: " + this.position + ".",
                            Math.Abs
                        );

                        return result;
                    }
                    else if (function == SymType.NORM)
                    {
                        double[] l = this.left.FirstResult(variables);

                        // Euclidean length of a vector: with v = [3,4], norm(v) gives [5]. A
                        // scalar argument throws.
                        if (l.Length == 1)
                        {
                            throw new Exception("Norm of a scalar! Position: " + this.position + ".");
                        }
                        else
                        {
                            double[] result = new double[1];
                            for (int i = 0; i < l.Length; i++)
                            {
                                result[0] += l[i] * l[i];
                            }
                            // Square root of the sum of squares accumulated above.
                            result[0] = Math.Sqrt(result[0]);
                            return result;
                        }
                    }
                    else if (function == SymType.CEIL)
                    {
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        // ceil(-1.5) gives -1 and floor(-1.5) gives -2; both accept scalars only.
                        FirstOneScalar(
                            l, ref result,
                            "Ceiling of a vector! Position: " + this.position + ".",
                            Math.Ceiling
                        );

                        return result;
                    }
                    else
                    {
                        // Reached for FLOOR and for any function SymType not matched earlier.
                        double[] l = this.left.FirstResult(variables);
                        double[] result = l;

                        FirstOneScalar(
                            l, ref result,
                            "Floor of a vector! Position: " + this.position + ".",
                            Math.Floor
                        );

                        return result;
                    }
                    #endregion
                }
            }

            /// <summary>
            /// Mirrors FirstResult, with the same recursion order and the same numbers for inputs
            /// FirstResult accepts, but without the length checks. The range checks for pow, log,
            /// ln, sqrt, asin and acos and the zero checks on / and % remain, with the same
            /// messages.
            /// </summary>
            public double[] SecondResult(Dictionary<string, double[]> variables)
            {
                #region typy
                if (this.type == SymType.NUMBER)
                {
                    return (double[])this.data;
                }
                else if (this.type == SymType.VARIABLE)
                {
                    if (this.left == null)
                    {
                        return variables[this.data.ToString()];
                    }
                    else
                    {
                        // The index is floored with no whole-number or bounds check. With x =
                        // [4,5,6], x[1.7] gives [5], and a position outside the array throws
                        // IndexOutOfRangeException.
                        double[] result = this.left.SecondResult(variables);
                        int pos = (int)Math.Floor(result[0]);
                        return new double[] { variables[this.data.ToString()][pos] };
                    }
                }
                else if (this.type == SymType.IVEC)
                {
                    return new double[] { 1, 0, 0 };
                }
                else if (this.type == SymType.JVEC)
                {
                    return new double[] { 0, 1, 0 };
                }
                else if (this.type == SymType.KVEC)
                {
                    return new double[] { 0, 0, 1 };
                }
                #endregion
                #region operace
                else if (this.type == SymType.ADD)
                {
                    double[] l = this.left.SecondResult(variables);
                    double[] r = this.right.SecondResult(variables);

                    // The result length follows the left operand, and r is read at the same
                    // indexes; equal lengths give the same sums as FirstResult.
                    double[] result = new double[l.Length];
                    for (int i = 0; i < result.Length; i++)
                    {
                        result[i] = l[i] + r[i];
                    }

                    return result;
                }
                else if (this.type == SymType.SUB)
                {
                    if (this.left != null)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] r = this.right.SecondResult(variables);

                        double[] result = new double[l.Length];
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = l[i] - r[i];
                        }

                        return result;
                    }
                    else
                    {
                        double[] r = this.right.SecondResult(variables);

                        double[] result = new double[r.Length];
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = -r[i];
                        }

                        return result;
                    }

                }
                else if (this.type == SymType.MUL)
                {
                    double[] l = this.left.SecondResult(variables);
                    double[] r = this.right.SecondResult(variables);

                    // Same scaling rules as FirstResult, but two vectors give a single 0 here
                    // rather than an exception.
                    if (l.Length == 1)
                    {
                        double[] result = new double[r.Length];
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = l[0] * r[i];
                        }

                        return result;
                    }
                    else if (r.Length == 1)
                    {
                        double[] result = new double[l.Length];
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = l[i] * r[0];
                        }

                        return result;
                    }
                    else
                    {
                        return new double[1];
                    }
                }
                else if (this.type == SymType.DIV)
                {
                    double[] l = this.left.SecondResult(variables);
                    double[] r = this.right.SecondResult(variables);

                    // Only r[0] is read, so a vector divisor acts as its first element.
                    if (r[0] != 0)
                    {
                        double[] result = new double[l.Length];
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = l[i] / r[0];
                        }

                        return result;
                    }
                    else
                    {
                        throw new Exception("Division by zero! Position: " + this.position + ".");
                    }
                }
                else if (this.type == SymType.MOD)
                {
                    double[] l = this.left.SecondResult(variables);
                    double[] r = this.right.SecondResult(variables);

                    if (r[0] != 0)
                    {
                        double[] result = new double[l.Length];
                        for (int i = 0; i < result.Length; i++)
                        {
                            result[i] = l[i] % r[0];
                        }

                        return result;
                    }
                    else
                    {
                        throw new Exception("Modulo by zero! Position: " + this.position + ".");
                    }
                }
                #endregion
                else
                {
                    #region funkce
                    SymType function = (SymType)this.data;

                    if (function == SymType.POW)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] r = this.right.SecondResult(variables);
                        double[] result = l;

                        // Same argument-range condition as in FirstResult, applied to element 0 of
                        // each argument, with no scalar check.
                        SecondTwoScalarsCondition(
                            l, r, ref result,
                            !((l[0] == 0 && r[0] < 0) || (l[0] < 0 && r[0] > 0 && r[0] < 1) || (l[0] < 0 && r[0] > -1 && r[0] < 0)),
                            "Power has some invalid arguments! Position: " + this.position + ".",
                            Math.Pow
                        );

                        return result;
                    }
                    else if (function == SymType.LOG)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] r = this.right.SecondResult(variables);
                        double[] result = l;

                        // Arguments are swapped as in FirstResult: the first argument is the base
                        // and the second is the value.
                        SecondTwoScalarsCondition(
                            r, l, ref result,
                            !(l[0] <= 0 || l[0] == 1 || r[0] <= 0),
                            "Logarithm has some invalid arguments! Position: " + this.position + ".",
                            Math.Log
                        );

                        return result;
                    }
                    else if (function == SymType.EXP)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        // SecondOneScalar applies the function to element 0 only, so a vector
                        // argument yields the function of its first element.
                        SecondOneScalar(
                            l, ref result,
                            Math.Exp
                        );

                        return result;
                    }
                    else if (function == SymType.LN)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalarCondition(
                            l, ref result,
                            l[0] > 0,
                            "Argument of a natural logarithm must be > 0! Position: " + this.position + ".",
                            Math.Log
                        );

                        return result;
                    }
                    else if (function == SymType.SQRT)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalarCondition(
                            l, ref result,
                            l[0] >= 0,
                            "Argument of a radix must be >= 0! Position: " + this.position + ".",
                            Math.Sqrt
                        );

                        return result;
                    }
                    else if (function == SymType.SIN)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalar(
                            l, ref result,
                            Math.Sin
                        );

                        return result;
                    }
                    else if (function == SymType.COS)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalar(
                            l, ref result,
                            Math.Cos
                        );

                        return result;
                    }
                    else if (function == SymType.TAN)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalar(
                            l, ref result,
                            Math.Tan
                        );

                        return result;
                    }
                    else if (function == SymType.SMUL)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] r = this.right.SecondResult(variables);

                        // Dot product over the left operand's length, reading r at the same
                        // indexes.
                        double[] result = new double[1];
                        for (int i = 0; i < l.Length; i++)
                        {
                            result[0] += l[i] * r[i];
                        }

                        return result;
                    }
                    else if (function == SymType.ASIN)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalarCondition(
                            l, ref result,
                            l[0] >= -1 && l[0] <= 1,
                            "Argument of an arcus sinus must be >= -1 and <= 1! Position: " + this.position + ".",
                            Math.Asin
                        );

                        return result;
                    }
                    else if (function == SymType.ACOS)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalarCondition(
                            l, ref result,
                            l[0] >= -1 && l[0] <= 1,
                            "Argument of an arcus cosinus must be >= -1 and <= 1! Position: " + this.position + ".",
                            Math.Acos
                        );

                        return result;
                    }
                    else if (function == SymType.ATAN)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalar(
                            l, ref result,
                            Math.Atan
                        );

                        return result;
                    }
                    else if (function == SymType.VMUL)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] r = this.right.SecondResult(variables);

                        // Reads elements 0 to 2 of both sides and sizes the result by the left
                        // operand.
                        double[] result = new double[l.Length];
                        result[0] = l[1] * r[2] - l[2] * r[1];
                        result[1] = l[2] * r[0] - l[0] * r[2];
                        result[2] = l[0] * r[1] - l[1] * r[0];

                        return result;
                    }
                    else if (function == SymType.SINH)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalar(
                            l, ref result,
                            Math.Sinh
                        );

                        return result;
                    }
                    else if (function == SymType.COSH)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalar(
                            l, ref result,
                            Math.Cosh
                        );

                        return result;
                    }
                    else if (function == SymType.TANH)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalar(
                            l, ref result,
                            Math.Tanh
                        );

                        return result;
                    }
                    else if (function == SymType.ABS)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalar(
                            l, ref result,
                            Math.Abs
                        );

                        return result;
                    }
                    else if (function == SymType.NORM)
                    {
                        double[] l = this.left.SecondResult(variables);

                        // For a scalar argument this gives its absolute value, since the sum has
                        // one square: norm(-3) gives [3].
                        double[] result = new double[1];
                        for (int i = 0; i < l.Length; i++)
                        {
                            result[0] += l[i] * l[i];
                        }
                        result[0] = Math.Sqrt(result[0]);
                        return result;
                    }
                    else if (function == SymType.CEIL)
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalar(
                            l, ref result,
                            Math.Ceiling
                        );

                        return result;
                    }
                    else
                    {
                        double[] l = this.left.SecondResult(variables);
                        double[] result = l;

                        SecondOneScalar(
                            l, ref result,
                            Math.Floor
                        );

                        return result;
                    }
                    #endregion
                }
            }

            /// <summary>
            /// Applies function to a scalar argument and replaces result with a new one-element
            /// array. A vector argument throws errorMessage and leaves result as it was.
            /// </summary>
            private void FirstOneScalar(double[] lResult, ref double[] result, string errorMessage, FunctionOneScalar function)
            {
                if (lResult.Length == 1)
                {
                    result = new double[] { function.Invoke(lResult[0]) };
                }
                else
                {
                    throw new Exception(errorMessage);
                }
            }

            /// <summary>
            /// Two-argument form: both arguments must be scalars, checked left first, with one
            /// message for either failure.
            /// </summary>
            private void FirstTwoScalars(double[] lResult, double[] rResult, ref double[] result, string errorMessage, FunctionTwoScalars function)
            {
                if (lResult.Length == 1)
                {
                    if (rResult.Length == 1)
                    {
                        result = new double[] { function.Invoke(lResult[0], rResult[0]) };
                    }
                    else
                    {
                        throw new Exception(errorMessage);
                    }
                }
                else
                {
                    throw new Exception(errorMessage);
                }
            }

            /// <summary>
            /// Shape is checked before condition, so a vector argument reports errorMessage even
            /// when the condition, computed by the caller before this call, is also false.
            /// </summary>
            private void FirstOneScalarCondition(double[] lResult, ref double[] result, bool condition, string errorMessage, string errorConditionMessage, FunctionOneScalar function)
            {
                if (lResult.Length == 1)
                {
                    if (condition)
                    {
                        result = new double[] { function.Invoke(lResult[0]) };
                    }
                    else
                    {
                        throw new Exception(errorConditionMessage);
                    }
                }
                else
                {
                    throw new Exception(errorMessage);
                }
            }

            /// <summary>
            /// Checks lResult's length, then rResult's, then condition, and throws at the first
            /// failure. For log, the caller passes the value array as lResult and the base array as
            /// rResult.
            /// </summary>
            private void FirstTwoScalarsCondition(double[] lResult, double[] rResult, ref double[] result, bool condition, string errorMessage, string errorConditionMessage, FunctionTwoScalars function)
            {
                if (lResult.Length == 1)
                {
                    if (rResult.Length == 1)
                    {
                        if (condition)
                        {
                            result = new double[] { function.Invoke(lResult[0], rResult[0]) };
                        }
                        else
                        {
                            throw new Exception(errorConditionMessage);
                        }
                    }
                    else
                    {
                        throw new Exception(errorMessage);
                    }
                }
                else
                {
                    throw new Exception(errorMessage);
                }
            }

            /// <summary>
            /// No shape check: element 0 is used whatever the length.
            /// </summary>
            private void SecondOneScalar(double[] lResult, ref double[] result, FunctionOneScalar function)
            {
                result = new double[] { function.Invoke(lResult[0]) };
            }

            /// <summary>
            /// No shape check: element 0 of each array is used, lResult first.
            /// </summary>
            private void SecondTwoScalars(double[] lResult, double[] rResult, ref double[] result, FunctionTwoScalars function)
            {
                result = new double[] { function.Invoke(lResult[0], rResult[0]) };
            }

            /// <summary>
            /// Only the caller's precomputed condition is checked; element 0 is used whatever the
            /// length.
            /// </summary>
            private void SecondOneScalarCondition(double[] lResult, ref double[] result, bool condition, string errorConditionMessage, FunctionOneScalar function)
            {
                if (condition)
                {
                    result = new double[] { function.Invoke(lResult[0]) };
                }
                else
                {
                    throw new Exception(errorConditionMessage);
                }
            }

            /// <summary>
            /// Throws errorConditionMessage when condition is false; otherwise applies function to
            /// element 0 of each array, lResult first.
            /// </summary>
            private void SecondTwoScalarsCondition(double[] lResult, double[] rResult, ref double[] result, bool condition, string errorConditionMessage, FunctionTwoScalars function)
            {
                if (condition)
                {
                    result = new double[] { function.Invoke(lResult[0], rResult[0]) };
                }
                else
                {
                    throw new Exception(errorConditionMessage);
                }
            }
        }
    }
}
