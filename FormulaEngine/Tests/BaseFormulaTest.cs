/*
 * Base for the formula tests. Each test class gets its own TestFormulaContext and tailors it in
 * Setup. Formula text is then parsed through VelririxFormula.From and evaluated against that
 * context, reading either the whole Result or only its Value.
 */
using FormulaEngine.Engine;
using System;

namespace FormulaEngine.Tests
{
    public abstract class BaseFormulaTest : IDisposable
    {
        /// <summary>
        /// Field initializers run before the base constructor body, so the context already exists
        /// when the constructor calls Setup.
        /// </summary>
        protected readonly TestFormulaContext FormulaContext = new TestFormulaContext();

        protected BaseFormulaTest()
        {
            Setup();
        }

        protected Engine.Result GetResult(string formula)
        {
            return GetVelririxFormula(formula).Evaluate(FormulaContext);
        }

        protected object Evaluate(string formula)
        {
            return GetVelririxFormula(formula).Evaluate(FormulaContext).Value;
        }

        private static VelririxFormula GetVelririxFormula(string formula)
        {
            return VelririxFormula.From(formula, false);
        }

        protected virtual void Setup()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
