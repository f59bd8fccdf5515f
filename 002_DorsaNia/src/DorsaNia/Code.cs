/*
 * Compiles Python source text into reusable scripts and runs them, optionally against a variable
 * scope. Every `Code` instance is built through the private `CreateFrom`, which takes either the
 * source text or a file read through the shared engine, compiles it, and shows a message box
 * before rethrowing any syntax error. `Scope` wraps a variable table created from the same
 * runtime, and `Execute` runs the compiled code in that table. Both types read from
 * `ScriptManager`, so `ScriptManager.Initialize` must run before either is used.
 * `CreateBinaryArray` and `CreateFromByteArray` are inverses: a two-byte header followed by the
 * UTF-8 source, with the second byte holding `IsLimited`.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace DorsaNia
{
    /// <summary>
    /// Holds one script variable table taken from the shared runtime; values set here are visible
    /// to code executed with this scope.
    /// </summary>
    class Scope
    {
        public ScriptScope HostingScope { get; private set; }
        private Scope() { }
        /// <summary>
        /// The constructor is private, so this is the only way to get an instance, and it always
        /// has a live `HostingScope`.
        /// </summary>
        public static Scope Create()
        {
            return new Scope() { HostingScope = ScriptManager.Runtime.CreateScope() };
        }
        /// <summary>
        /// Builds a fresh scope and assigns every name/value pair found in this instance's table
        /// into it, so later additions or removals in either table do not affect the other.
        /// </summary>
        public Scope Copy(Scope scope)
        {
            Scope ret = Scope.Create();
            foreach (KeyValuePair<string, dynamic> item in this.HostingScope.GetItems())
            {
                ret.SetVariable(item.Key, item.Value);
            }
            return ret;
        }
        public void SetVariable(string name, dynamic value)
        {
            this.HostingScope.SetVariable(name, value);
        }
        public dynamic GetVariable(string name)
        {
            return this.HostingScope.GetVariable(name);
        }
        public bool TryGetVariable(string name, out dynamic value)
        {
            return this.HostingScope.TryGetVariable(name, out value);
        }
        public bool RemoveVariable(string name)
        {
            return this.HostingScope.RemoveVariable(name);
        }
        public bool ContainsVariable(string name)
        {
            return this.HostingScope.ContainsVariable(name);
        }
    }

    class Code
    {
        /// <summary>
        /// Set only by `CreateFrom`; `Execute` and `GetSourceCodeAsString` dereference `Compiled`
        /// and `Source` directly.
        /// </summary>
        public CompiledCode Compiled { get; private set; }
        public ScriptSource Source { get; private set; }

        /// <summary>
        /// ゲームに影響を及ぼす命令を無制限に行えるかどうか
        /// </summary>
        public bool IsLimited { get; private set; }
        /// <summary>
        /// 名前。CreateFromFileの場合はファイルのパスが与えられる。
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_Path;
            }
            // Write-once: the value is stored only while the backing field is still empty, so the
            // object initializer in `CreateFrom` sets it and later assignments are ignored (an
            // empty value leaves it open).
            set
            {
                if (this.m_Path == string.Empty)
                {
                    this.m_Path = value;
                }
            }
        }
        private string m_Path = string.Empty;
        /// <summary>
        /// 空のインスタンスを作る。
        /// </summary>
        public Code(bool isLimited)
        {
            // Guards against use before `ScriptManager.Initialize`, since compiling and scope
            // creation both go through the static engine.
            if (ScriptManager.Engine == null)
            {
                throw new NullReferenceException("ScriptManagerが初期化されていません。");
            }
            this.IsLimited = isLimited;
        }
        public bool Execute()
        {
            return this.Execute(null);
        }
        /// <summary>
        /// A null scope runs the code in a new default scope from the engine. The method returns
        /// true on success; on any failure it reports and rethrows, so it never returns false.
        /// </summary>
        public bool Execute(Scope scope)
        {
            try
            {
                if (scope != null)
                {
                    this.Compiled.Execute(scope.HostingScope);
                }
                else
                {
                    this.Compiled.Execute();
                }
            }
            catch (Exception e)
            {
                // The message names the script by its path when one was recorded, and otherwise
                // shows the whole source text so the failing script can still be identified.
                string errorMessage = string.Empty;
                if (this.Name != string.Empty)
                {
                    errorMessage = "Error : " + e.ToString() + "\nIn : " + Name;
                }
                else
                {
                    errorMessage = "Error : " + e.ToString() + "\nIn : " + GetSourceCodeAsString();
                }
                MessageBox.Show(errorMessage);
                // Rethrown after the message box so callers still see the failure and can stop.
                throw e;
            }
            return true;
        }
        /// <summary>
        /// 現在のインスタンスから、ソースファイルの文字列を取得する。
        /// </summary>
        /// <returns></returns>
        public string GetSourceCodeAsString()
        {
            return this.Source.GetCode();
        }
        /// <summary>
        /// 現在のインスタンスから、前セッションで抽出したファイルデータのバイナリ配列を作り出す。
        /// </summary>
        /// <returns></returns>
        public byte[] CreateBinaryArray()
        {
            // Layout example: a limited script "a=1" gives 3 source bytes plus the 2 header bytes,
            // that is {0x00, 0x01, 'a', '=', '1'}; byte 0 is left at zero.
            Encoding encoding = Encoding.UTF8;
            int byteCount = encoding.GetByteCount(this.GetSourceCodeAsString());

            byteCount += 2; // 先頭の2バイト分はファイル情報を格納するセル。
            byte[] data = new byte[byteCount];

            // Only byte 1 carries information; `CreateFromByteArray` treats exactly 0x01 as
            // limited and any other value as unlimited.
            if (this.IsLimited == true)
            {
                data[1] = 0x01;
            }
            else
            {
                data[1] = 0x00;
            }
            // The char count is the string's length and the UTF-8 output starts at offset 2, so it
            // fills exactly the buffer sized above.
            encoding.GetBytes(this.GetSourceCodeAsString(), 0, this.GetSourceCodeAsString().Length, data, 2);

            return data;
        }
        public static Code CreateFromByteArray(byte[] data)
        {
            Encoding encoding = Encoding.UTF8;
            // Skips the two header bytes written by `CreateBinaryArray`. The array must hold at
            // least two bytes, otherwise the count passed to `GetString` is negative.
            string sourcecode = encoding.GetString(data, 2, data.Length - 2);
            return CreateFrom(sourcecode, data[1] == 0x01, string.Empty, null);
        }
        public static Code CreateFromString(string sourcecode)
        {
            // Scripts made from plain strings are always marked limited and have no name.
            return CreateFrom(sourcecode, true, string.Empty, null);
        }
        public static Code CreateFromString(string[] sourcecode)
        {
            // Every element, the last one included, is followed by CRLF; for example {"a=1","b=2"}
            // becomes "a=1\r\nb=2\r\n".
            StringBuilder temp = new StringBuilder();
            foreach (string element in sourcecode)
            {
                temp.Append(element);
                temp.Append("\r\n");
            }
            return CreateFrom(temp.ToString(), true, string.Empty, null);
        }
        /// <summary>
        /// バイナリデータから、スクリプトを作り出す。
        /// </summary>
        /// <param name="data"></param>
        /// <param name="enc"></param>
        /// <param name="isLimited"></param>
        /// <returns></returns>
        public static Code CreateFromStringByteArray(byte[] data, Encoding enc, bool isLimited)
        {
            // Unlike `CreateFromByteArray`, this expects no header: the whole array is decoded
            // with the given encoding.
            string sourcecode = enc.GetString(data);
            return Code.CreateFrom(sourcecode, isLimited, string.Empty, null);
        }
        /// <summary>
        /// ソースコードからスクリプトインスタンスを作る…が、Microsoftさん
        /// お願いだから空文字判定して…。
        /// </summary>
        /// <param name="sourcecode"></param>
        /// <param name="isLimited"></param>
        /// <param name="path"></param>
        /// <param name="enc"></param>
        /// <returns></returns>
        private static Code CreateFrom(string sourcecode, bool isLimited, string path, Encoding enc)
        {
            CompiledCode tempCompiledCode = null;
            ScriptSource tempScriptSource = null;
            try
            {
                // A non-empty string is compiled as a sequence of statements. An empty string
                // instead selects the file branch, which reads `path` with `enc`.
                if (sourcecode != string.Empty)
                {
                    tempScriptSource = ScriptManager.Engine.CreateScriptSourceFromString(sourcecode, SourceCodeKind.Statements);
                }
                else
                {
                    tempScriptSource = ScriptManager.Engine.CreateScriptSourceFromFile(path, enc);
                }
                tempCompiledCode = tempScriptSource.Compile();
            }
            catch (SyntaxErrorException e)
            {
                // Only syntax errors are caught here; the engine's formatter turns them into
                // readable text. Other compile failures propagate without a message box.
                ExceptionOperations eo = null;
                eo = ScriptManager.Engine.GetService<ExceptionOperations>();
                string error = eo.FormatException(e);
                string errorMessage = string.Empty;
                if (sourcecode != string.Empty)
                {
                    errorMessage = "Syntax error\nError : " + error + "\nIn : " + sourcecode;
                }
                else
                {
                    errorMessage = "Syntax error\nError : " + error + "\nIn : " + path;
                }
                MessageBox.Show(errorMessage, "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Rethrown so no half-built `Code` is returned when compilation fails.
                throw e;

            }
            // The object initializer runs after the constructor, so the engine check and
            // `IsLimited` are already in place; `Name` takes `path` because `m_Path` is still
            // empty at this point.
            return new Code(isLimited)
            {
                Source = tempScriptSource,
                Compiled = tempCompiledCode,
                Name = path,
            };
        }
    }
}
