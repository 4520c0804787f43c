/*
 * JScriptConverter evaluates the binding's ConverterParameter as a JScript expression. The bound
 * value or values are available to it as the array "values". A static constructor compiles a small
 * JScript class once per application domain, and all converter instances share its Evaluate method
 * through a delegate. Only the forward direction is supported.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using Microsoft.JScript;

namespace PointMap.Wpf.Converters
{
    public class JScriptConverter
       : IValueConverter, IMultiValueConverter
    {
        private static readonly Evaluator evaluator;
        private bool _trap;

        static JScriptConverter()
        {
            var cp = new CompilerParameters
            {
                GenerateInMemory = true
            };

            // Every loaded assembly with a file on disk is referenced, so the evaluated code can
            // use types from those assemblies.
            foreach (var file in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (File.Exists(file.Location))
                {
                    cp.ReferencedAssemblies.Add(file.Location);
                }
            }

            // eval runs inside Evaluate, so the expression can refer to the parameter named
            // values.
            const string code = @"import System;

                class Eval
                {
                    public function Evaluate(code : String, values : Object[]) : Object
                    {
                        return eval(code);
                    }
                }";

            var cr = new JScriptCodeProvider().CompileAssemblyFromSource(cp, code);
            var type = cr.CompiledAssembly.GetType("Eval");

            // A delegate bound to one Eval instance avoids reflection on every conversion.
            evaluator = Delegate.CreateDelegate(typeof(Evaluator), Activator
                .CreateInstance(type), "Evaluate") as Evaluator;
        }

        private delegate object Evaluator(string code, object[] values);

        public bool TrapExceptions
        {
            get { return _trap; }
            set { _trap = value; }
        }

        public object Convert(object[] values, Type targetType,
            object parameter,
            CultureInfo culture)
        {
            try
            {
                // For example, a parameter of "values[0] * 2" with a bound value of 3 yields 6.
                return evaluator(parameter.ToString(), values);
            }
            catch
            {
                // With TrapExceptions set, any failure returns Binding.DoNothing, which leaves the
                // target unchanged instead of throwing.
                if (_trap) return System.Windows.Data.Binding.DoNothing;
                throw;
            }
        }

        public object Convert(object value, Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // A single value is wrapped in a one-element array, so expressions use values[0].
            return Convert(new[]
                {
                    value
                },
                targetType,
                parameter,
                culture);
        }

        public object[] ConvertBack(object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
