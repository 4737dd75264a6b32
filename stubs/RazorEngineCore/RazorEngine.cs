// Replacement for RazorEngineCore (not served): templates compiled and rendered by RazorLight.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using RazorLight;

namespace RazorEngineCore
{
    public class RazorEngine
    {
        public RazorEngineCompiledTemplate Compile(string content)
        {
            var template = new RazorEngineCompiledTemplate(content);
            template.Build();
            return template;
        }
    }

    public class RazorEngineCompiledTemplate
    {
        private static readonly RazorLightEngine Engine = new RazorLightEngineBuilder()
            .UseNoProject()
            .UseMemoryCachingProvider()
            .SetOperatingAssembly(typeof(RazorEngineCompiledTemplate).Assembly)
            .Build();
        private static readonly object Sync = new object();

        private readonly string content;
        private readonly string key;

        internal RazorEngineCompiledTemplate(string content)
        {
            this.content = content;
            key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(content)));
        }

        internal void Build()
        {
            lock (Sync)
            {
                Engine.Options.DynamicTemplates[key] = content;
                Engine.CompileTemplateAsync(key).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Writes the template's source text, not compiled code as RazorEngineCore does, so
        /// LoadFromFile reads back source that RazorLight compiles again when it runs.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            File.WriteAllText(fileName + ".tmp", content);
            File.Move(fileName + ".tmp", fileName, true);
        }

        public static RazorEngineCompiledTemplate LoadFromFile(string fileName)
        {
            return new RazorEngineCompiledTemplate(File.ReadAllText(fileName));
        }

        public string Run(object model = null)
        {
            lock (Sync)
                Engine.Options.DynamicTemplates[key] = content;
            return Engine.CompileRenderAsync(key, model).GetAwaiter().GetResult();
        }
    }
}
