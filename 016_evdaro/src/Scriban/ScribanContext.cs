/*
 * Builds the shared Scriban scripting environment. ScribanContext fills a case-insensitive global
 * object with the helper classes, some at the top level and the rest under namespace objects such
 * as "string" or "timespan". It pushes that object into a ScribanTemplateContext. Every
 * ScribanTemplate made through GetTemplate renders against this one context. Values added later
 * with Add or Import are therefore seen by any later render.
 */
using System;
using System.Collections.Generic;
using evdaro.Assorted;
using evdaro.Scriban.Functions;
using Scriban;
using Scriban.Functions;
using Scriban.Runtime;
using Scriban.Syntax;

namespace evdaro.Scriban
{
    public class ScribanContext
    {
        internal TemplateContext _templateContext;
        internal ScriptObject _scriptObject;
        /// <summary>
        /// The identity renamer keeps .NET member names as they are. This lets templates call
        /// members by their .NET names as well as by Scriban's default names.
        /// </summary>
        private MemberRenamerDelegate _memberRenamer = delegate (System.Reflection.MemberInfo member) { return member.Name; };
        private IEqualityComparer<string> _keyComparer = StringComparer.InvariantCultureIgnoreCase;

        public ScribanContext(object parent = null)
        {
            // The functions are loaded before the template context exists. An override of
            // AddFunctions runs from here, before the body of any derived constructor.
            _scriptObject = new ScriptObject(_keyComparer);


            AddFunctions();

            _templateContext = new ScribanTemplateContext(parent, _keyComparer);
            
            _templateContext.MemberRenamer = _memberRenamer;
            _templateContext.PushGlobal(_scriptObject);
        }

        protected virtual void AddFunctions()
        {
            AddFunction(typeof(evdaro.Scriban.Functions.BaseFunctions));

            // Each namespace is a nested object, so templates call these helpers through it, as in
            // string.<name>.
            AddFunction("string",   typeof(evdaro.Scriban.Functions.StringFunctions));
            AddFunction("timespan", typeof(evdaro.Scriban.Functions.TimeSpanFunctions));
            AddFunction("datetime", typeof(evdaro.Scriban.Functions.DateTimeFunctions));
            AddFunction("math",     typeof(evdaro.Scriban.Functions.MathFunctions));
            AddFunction("array",    typeof(evdaro.Scriban.Functions.ArrayFunctions));
            AddFunction("number",   typeof(evdaro.Scriban.Functions.NumberFunctions));


            // The name "date" gives Scriban's own date functions, while "datetime" gives the
            // extended class above.
            AddFunction("date", typeof(global::Scriban.Functions.DateTimeFunctions));
            AddFunction("html", typeof(HtmlFunctions));
            AddFunction("object", typeof(ObjectFunctions));
            AddFunction("regex", typeof(RegexFunctions));
        }

        /// <summary>
        /// Imports each type twice: once under the .NET names through the identity renamer, and
        /// once with Scriban's default renaming.
        /// </summary>
        protected void AddFunction(Type functionsType)
        {
            _scriptObject.Import(functionsType, null, _memberRenamer);
            _scriptObject.Import(functionsType);
        }

        protected void AddFunction(string ns, Type functionsType)
        {   
            ScriptObject SecondScriptObject = new ScriptObject(this._keyComparer);

            SecondScriptObject.Import(functionsType, null, _memberRenamer);
            SecondScriptObject.Import(functionsType);

            // The namespace entry is stored as read-only, which keeps templates from replacing it.
            _scriptObject.SetValue(ns, SecondScriptObject, true);
        }

        public ScribanTemplate GetTemplate(string templateString)
        {
            return new ScribanTemplate(this, templateString);
        }
   
        public void   Import(object value)
        {
            if (value == null) return;

            _scriptObject.Import(value, null, _memberRenamer);         
        }

        /// <summary>
        /// An empty key is ignored. The value is stored as writable, so a later Add with the same
        /// key overwrites it.
        /// </summary>
        public void Add(string key, object value)
        {
            if (key.IsNullOrEmpty()) return;

            _scriptObject.SetValue(key, value, false);
        }

        public void Remove(string key)
        {
            if (_scriptObject.ContainsKey(key)) _scriptObject.Remove(key); 
        }
    }
}
