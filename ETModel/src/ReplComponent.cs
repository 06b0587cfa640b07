/*
 * Runs console command lines against the public methods of every AReplCommandProvider found by
 * Load. Execute splits a line into a command name and argument text, takes the first provider
 * whose Name begins the command, and collects that provider's public instance methods named by the
 * rest of the command. It scores each method against the tokenized arguments and invokes the best
 * one with bound values. A leading ExecutionContext parameter is filled in automatically and not
 * counted as an argument. Returned tasks are awaited, other non-void results are printed, and any
 * exception is printed as its type and message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace ETModel
{
    /// <summary>
    /// The server's console: a line "prefix.Method arg arg ..." calls the public method of the
    /// provider whose Name is the prefix. Arguments are "quoted strings", integers, true/false,
    /// [a,b] arrays, a {...} JSON object for a DData, null, or a bare word taken as a string.
    /// The overload is chosen by argument count and the kinds of the arguments.
    /// </summary>
    public class ReplComponent : SingleComponent<ReplComponent>
    {
        /// <summary>
        /// Filled by Load in assembly and type order. Execute takes the first provider whose Name
        /// prefixes the command, so when one Name is a prefix of another, the provider found first
        /// wins.
        /// </summary>
        private readonly List<AReplCommandProvider> providers = new List<AReplCommandProvider>();

        public void Load(IEnumerable<Assembly> assemblies)
        {
            // Clearing first lets Load be called again with a new set of assemblies without
            // keeping duplicates.
            this.providers.Clear();
            foreach (Assembly assembly in assemblies)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (!type.IsAbstract && typeof(AReplCommandProvider).IsAssignableFrom(type))
                    {
                        this.providers.Add((AReplCommandProvider)Activator.CreateInstance(type));
                    }
                }
            }
        }

        /// <summary>
        /// Reads lines on a background thread and runs each on the main thread, in order.
        /// </summary>
        public void StartConsole(TextReader input, TextWriter output)
        {
            var context = new AReplCommandProvider.ExecutionContext(output);
            // Only one line is in flight at a time: the reader thread waits on done until the main
            // thread has finished the command, so commands run in input order and their output
            // does not interleave.
            var thread = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    var done = new ManualResetEventSlim();
                    string command = line;
                    // command is a fresh copy for the closure; line is declared outside the loop
                    // and is overwritten by the next read.
                    MainThreadSynchronizationContext.Instance.Post(() => this.Run(context, command, done).Coroutine());
                    done.Wait();
                }
            }) { IsBackground = true, Name = "Console" };
            thread.Start();
        }

        private async ETVoid Run(AReplCommandProvider.ExecutionContext context, string line, ManualResetEventSlim done)
        {
            try
            {
                await this.Execute(context, line);
            }
            finally
            {
                // The finally releases the waiting reader thread even if Execute throws; without
                // it the console thread would block forever.
                done.Set();
            }
        }

        public async ETTask Execute(AReplCommandProvider.ExecutionContext context, string line)
        {
            line = line.Trim();
            if (line.Length == 0)
            {
                return;
            }
            try
            {
                // A line such as p.Go 5 "x" gives the name p.Go and the argument text 5 "x"; a
                // line without whitespace has no arguments.
                int space = line.IndexOfAny(new[] { ' ', '\t' });
                string name = space < 0 ? line : line.Substring(0, space);
                List<Token> args = Tokenize(space < 0 ? "" : line.Substring(space + 1));

                // The prefix match is ordinal. method is the rest of the name, so a provider named
                // p. given the command p.Go looks for methods called Go.
                AReplCommandProvider provider = this.providers.FirstOrDefault(p => name.StartsWith(p.Name, StringComparison.Ordinal));
                string method = provider == null ? null : name.Substring(provider.Name.Length);
                MethodInfo[] candidates = provider == null ? Array.Empty<MethodInfo>() : provider.GetType()
                        .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .Where(m => m.Name == method && m.DeclaringType != typeof(object) && !m.IsSpecialName).ToArray();
                if (candidates.Length == 0)
                {
                    context.Print($"Unknown command: {name}");
                    return;
                }

                MethodInfo best = null;
                int bestScore = -1;
                // Only a strictly higher score replaces best, so on a tie the candidate that
                // GetMethods returned first is kept.
                foreach (MethodInfo candidate in candidates)
                {
                    int score = Score(candidate, args);
                    if (score > bestScore)
                    {
                        best = candidate;
                        bestScore = score;
                    }
                }
                // best stays null only when every candidate scored -1.
                if (best == null)
                {
                    // The message lists the token kinds found, for example (Number, Word).
                    context.Print($"No form of {name} takes ({string.Join(", ", args.Select(a => a.Kind))})");
                    return;
                }

                object result;
                try
                {
                    // Invoke wraps the method's own exception in TargetInvocationException;
                    // unwrapping it makes the printed type and message the method's own.
                    result = best.Invoke(provider, Bind(best, args, context));
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    throw e.InnerException;
                }

                // A plain ETTask is awaited and nothing is printed. A result implementing
                // IETTaskResult is awaited through Await and its value is printed. An ETVoid is
                // not awaited. A void method returns null, and the ReturnType check keeps that
                // null from being printed.
                switch (result)
                {
                    case ETTask task:
                        await task;
                        break;
                    case IETTaskResult task:
                        context.Print(await Await(task));
                        break;
                    case ETVoid _:
                        break;
                    default:
                        if (best.ReturnType != typeof(void))
                        {
                            context.Print(result);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Tokenizing errors, JSON errors, conversion failures and the command's own
                // exceptions all end here as one printed line, so a bad line never stops the
                // console.
                context.Print($"{e.GetType().Name}: {e.Message}");
            }
        }

        /// <summary>
        /// Bridges an IETTaskResult, whose result type isn't known statically, to an
        /// ETTask&lt;object&gt;. On completion it reads GetResultObject and forwards either the
        /// value or the exception.
        /// </summary>
        private static ETTask<object> Await(IETTaskResult task)
        {
            var tcs = ETTask<object>.Create();
            task.OnCompleted(() =>
            {
                object value;
                try
                {
                    value = task.GetResultObject();
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                    return;
                }
                tcs.SetResult(value);
            });
            return tcs;
        }

        /// <summary>
        /// An ExecutionContext first parameter is supplied by Bind, so Score and Bind match tokens
        /// only against the parameters after it.
        /// </summary>
        private static ParameterInfo[] Arguments(MethodInfo method)
        {
            ParameterInfo[] parameters = method.GetParameters();
            return parameters.Length > 0 && parameters[0].ParameterType == typeof(AReplCommandProvider.ExecutionContext)
                    ? parameters.Skip(1).ToArray() : parameters;
        }

        /// <summary>
        /// How well the arguments fit the method, or -1 when they don't.
        /// </summary>
        private static int Score(MethodInfo method, List<Token> args)
        {
            ParameterInfo[] parameters = Arguments(method);
            // More tokens than parameters never fits. Fewer tokens fit only if every parameter
            // left over has a default. For M(int a, string b = "x"), the arguments 7 score 3, the
            // arguments 7 hi score 3 + 2 = 5, and hi alone scores -1 because a word cannot fill an
            // int.
            if (args.Count > parameters.Length)
            {
                return -1;
            }
            int score = 0;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i >= args.Count)
                {
                    if (!parameters[i].HasDefaultValue)
                    {
                        return -1;
                    }
                    continue;
                }
                int fit = Fit(args[i], parameters[i].ParameterType);
                if (fit < 0)
                {
                    return -1;
                }
                score += fit;
            }
            return score;
        }

        /// <summary>
        /// Returns 3 for an exact kind, a lower score for a looser fit, and -1 when the token
        /// cannot fill the type; summed over all arguments, these weights decide between overloads.
        /// </summary>
        private static int Fit(Token token, Type type)
        {
            switch (token.Kind)
            {
                case TokenKind.Null:
                    // null fits any reference type or Nullable<T>, with the lowest score that
                    // still counts as a fit.
                    return !type.IsValueType || Nullable.GetUnderlyingType(type) != null ? 1 : -1;
                case TokenKind.String:
                    return type == typeof(string) ? 3 : -1;
                case TokenKind.Word:
                    // A bare word also fills only a string, but scores below a quoted string.
                    return type == typeof(string) ? 2 : -1;
                case TokenKind.Bool:
                    return type == typeof(bool) ? 3 : -1;
                case TokenKind.Object:
                    return type == typeof(DData) ? 3 : -1;
                case TokenKind.Number:
                    // A number written with a fraction or exponent was tokenized as a double and
                    // fits only float or double.
                    if (token.Value is double)
                    {
                        return type == typeof(double) || type == typeof(float) ? 3 : -1;
                    }
                    long n = (long)token.Value;
                    // An int fits only when the value is in range: 3000000000 fails for int but
                    // scores 2 for long, so 5 prefers an int overload (3) over a long one (2).
                    if (type == typeof(int))
                    {
                        return n >= int.MinValue && n <= int.MaxValue ? 3 : -1;
                    }
                    if (type == typeof(long))
                    {
                        return 2;
                    }
                    // ChangeType is tried as a range test: 300 fails for byte with
                    // OverflowException, and so does -1 for uint.
                    if (type == typeof(ushort) || type == typeof(short) || type == typeof(byte) || type == typeof(uint))
                    {
                        try
                        {
                            System.Convert.ChangeType(n, type, CultureInfo.InvariantCulture);
                            return 2;
                        }
                        catch (OverflowException)
                        {
                            return -1;
                        }
                    }
                    // Integers fit float or double last, with a score of 1, so an int or long
                    // overload wins when one exists.
                    return type == typeof(double) || type == typeof(float) ? 1 : -1;
                case TokenKind.Array:
                    // Only arrays and List<T> take an array token. Every item must fit the element
                    // type, and an empty [] fits any such type with a score of 3.
                    Type element = type.IsArray ? type.GetElementType()
                            : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                    if (element == null)
                    {
                        return -1;
                    }
                    foreach (Token item in (List<Token>)token.Value)
                    {
                        if (Fit(item, element) < 0)
                        {
                            return -1;
                        }
                    }
                    return 3;
            }
            return -1;
        }

        private static object[] Bind(MethodInfo method, List<Token> args, AReplCommandProvider.ExecutionContext context)
        {
            ParameterInfo[] all = method.GetParameters();
            ParameterInfo[] parameters = Arguments(method);
            // skip is 1 when the first parameter is the ExecutionContext, otherwise 0.
            int skip = all.Length - parameters.Length;
            var values = new object[all.Length];
            if (skip > 0)
            {
                values[0] = context;
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                // A missing argument takes the parameter's default value; Score has already
                // checked that one exists.
                values[i + skip] = i < args.Count ? Convert(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
            }
            return values;
        }

        private static object Convert(Token token, Type type)
        {
            switch (token.Kind)
            {
                case TokenKind.Null:
                    return null;
                case TokenKind.Number:
                    // ChangeType turns the long or double token into the parameter type, for
                    // example 5 into an int; Fit has already checked that the value is in range.
                    return System.Convert.ChangeType(token.Value, type, CultureInfo.InvariantCulture);
                case TokenKind.Array:
                    var items = (List<Token>)token.Value;
                    // For a List<T> the element type is its only generic argument; Fit allowed no
                    // other generic type here.
                    Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    Array array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(Convert(items[i], element), i);
                    }
                    if (type.IsArray)
                    {
                        return array;
                    }
                    // Items are first converted into a typed array, then copied into a new list
                    // made with its parameterless constructor.
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (object item in array)
                    {
                        list.Add(item);
                    }
                    return list;
                default:
                    // String, Word, Bool and Object tokens already hold a string, a bool or a
                    // DData, which Fit matched exactly to the parameter type.
                    return token.Value;
            }
        }

        private enum TokenKind
        {
            String,
            Word,
            Number,
            Bool,
            Null,
            Array,
            Object,
        }

        /// <summary>
        /// Value is a string for String and Word, a long or double for Number, a bool for Bool,
        /// null for Null, a List&lt;Token&gt; for Array, and a DData for Object.
        /// </summary>
        private sealed class Token
        {
            public TokenKind Kind;
            public object Value;
        }

        /// <summary>
        /// Splits the argument text into tokens separated by whitespace; empty or all-blank text
        /// gives an empty list.
        /// </summary>
        private static List<Token> Tokenize(string text)
        {
            var tokens = new List<Token>();
            int pos = 0;
            while (true)
            {
                SkipSpace(text, ref pos);
                if (pos >= text.Length)
                {
                    return tokens;
                }
                tokens.Add(ReadToken(text, ref pos, false));
            }
        }

        private static void SkipSpace(string text, ref int pos)
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
        }

        private static Token ReadToken(string text, ref int pos, bool inArray)
        {
            char c = text[pos];
            if (c == '"')
            {
                return new Token { Kind = TokenKind.String, Value = ReadQuoted(text, ref pos) };
            }
            if (c == '[')
            {
                // Inside brackets, commas are skipped rather than required, so [1,2], [1 2] and
                // [1,,2] all give two items. Nested brackets recurse.
                pos++;
                var items = new List<Token>();
                while (true)
                {
                    SkipSpace(text, ref pos);
                    if (pos >= text.Length)
                    {
                        throw new FormatException("missing ]");
                    }
                    if (text[pos] == ']')
                    {
                        pos++;
                        return new Token { Kind = TokenKind.Array, Value = items };
                    }
                    if (text[pos] == ',')
                    {
                        pos++;
                        continue;
                    }
                    items.Add(ReadToken(text, ref pos, true));
                }
            }
            if (c == '{')
            {
                // Braces are matched by depth, and quoted strings are skipped so a brace inside a
                // string does not count. The exact balanced span is then parsed as JSON into a
                // DData.
                int start = pos;
                int depth = 0;
                for (; pos < text.Length; pos++)
                {
                    if (text[pos] == '"')
                    {
                        ReadQuoted(text, ref pos);
                        // ReadQuoted leaves pos just after the closing quote; stepping back one
                        // lets the loop's pos++ land there.
                        pos--;
                    }
                    else if (text[pos] == '{')
                    {
                        depth++;
                    }
                    else if (text[pos] == '}' && --depth == 0)
                    {
                        pos++;
                        return new Token { Kind = TokenKind.Object, Value = Serializer.JsonText.Deserialize<DData>(text.Substring(start, pos - start)) };
                    }
                }
                throw new FormatException("missing }");
            }

            int begin = pos;
            // A bare word runs to the next whitespace; inside an array it also stops at a comma or
            // a closing bracket, so [a,b] gives the words a and b.
            while (pos < text.Length && !char.IsWhiteSpace(text[pos]) && !(inArray && (text[pos] == ',' || text[pos] == ']')))
            {
                pos++;
            }
            string word = text.Substring(begin, pos - begin);
            if (word == "null")
            {
                return new Token { Kind = TokenKind.Null };
            }
            if (word == "true" || word == "false")
            {
                return new Token { Kind = TokenKind.Bool, Value = word == "true" };
            }
            // Integers are tried first, so 12 becomes a long; only after that is a double tried.
            if (long.TryParse(word, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long n))
            {
                return new Token { Kind = TokenKind.Number, Value = n };
            }
            // The first-character test keeps words such as NaN or Infinity as words, while 1.5 and
            // -2e3 become doubles.
            if ((char.IsDigit(word[0]) || word[0] == '-') && double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
            {
                return new Token { Kind = TokenKind.Number, Value = d };
            }
            return new Token { Kind = TokenKind.Word, Value = word };
        }

        /// <summary>
        /// Reads from the opening quote to the matching closing quote and leaves pos just after it.
        /// A backslash keeps the next character as it is, except that n and t become a newline and
        /// a tab, so a backslash followed by a quote puts a quote inside the string.
        /// </summary>
        private static string ReadQuoted(string text, ref int pos)
        {
            var sb = new StringBuilder();
            pos++;
            while (pos < text.Length)
            {
                char c = text[pos++];
                if (c == '"')
                {
                    return sb.ToString();
                }
                if (c == '\\' && pos < text.Length)
                {
                    char e = text[pos++];
                    sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e);
                    continue;
                }
                sb.Append(c);
            }
            // An unterminated string throws FormatException, which Execute prints like any other
            // error.
            throw new FormatException("missing closing quote");
        }
    }
}
