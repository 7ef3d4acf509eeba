/*
 * Holds one part of an accessor in one of two forms: a named accessor with an optional model type
 * and a global flag, or an already computed function Result. IsFunction tells the two forms apart.
 */
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;

namespace FormulaEngine.Engine
{
    public class AccessorComponent
    {
        public readonly bool IsGlobal;
        public readonly string Accessor;
        public readonly string ModelType;
        public readonly bool IsFunction;
        public readonly Result Value;

        public AccessorComponent(string accessor, string modelType = null, bool isGlobal = false)
        {
            this.IsGlobal = isGlobal;
            this.Accessor = accessor;
            this.ModelType = modelType;
            this.IsFunction = false;
        }

        /// <summary>
        /// In the function form only Value carries data, and the name, model type and global flag
        /// are cleared.
        /// </summary>
        public AccessorComponent(Result value)
        {
            IsFunction = true;
            Value = value;
            IsGlobal = false;
            Accessor = null;
            ModelType = null;
        }
    }
}
