/*
 * (^ object name args...): calls the object's public method of that name whose parameters take the
 * evaluated arguments, casting script numbers, booleans and strings to primitive parameters through
 * the interpreter's casting helpers. The name is a symbol or a string.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Garrevik.Handy.Lisp
{
	public class Binvoke : Function
	{
		public Binvoke() : base("invoke")
		{
		}

		internal static String memberName(Interpreter interp, Object name, EvalContext context)
		{
			return name is LispObject ? ((LispObject) name).getName() : (String) interp.evaluateSExp(name, context);
		}

		public override System.Object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			Object target = interp.evaluateSExp(sexp[0], context);
			String name = memberName(interp, sexp[1], context);
			ArrayList args = new ArrayList();
			for (int i = 2; i < sexp.Count; i++)
			{
				args.Add(interp.evaluateSExp(sexp[i], context));
			}
			foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (method.Name != name || parameters.Length != args.Count)
					continue;
				Object[] values = new Object[args.Count];
				int i = 0;
				for (; i < values.Length; i++)
				{
					Type type = parameters[i].ParameterType;
					if (interp.isPrimitive(type) && interp.isPrimitiveCastable(args[i], type))
						values[i] = interp.castToPrimitive(args[i], type);
					else if (args[i] == null ? !type.IsValueType : type.IsInstanceOfType(args[i]))
						values[i] = args[i];
					else
						break;
				}
				if (i == values.Length)
				{
					try
					{
						return method.Invoke(target, values);
					}
					catch (TargetInvocationException e)
					{
						throw new RunTimeException(e.InnerException.Message, e.InnerException);
					}
				}
			}
			throw new RunTimeException("No method " + name + " with " + args.Count + " args in " + target.GetType());
		}
	}

	/// <summary>
	/// (@ object name): the value of the object's public property or field of that name.
	/// </summary>
	public class Bvalue : Function
	{
		public Bvalue() : base("value")
		{
		}

		public override int numArguments()
		{
			return 2;
		}

		public override System.Object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			Object target = interp.evaluateSExp(sexp[0], context);
			String name = Binvoke.memberName(interp, sexp[1], context);
			PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
			if (property != null)
				return property.GetValue(target, null);
			FieldInfo field = target.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
			if (field == null)
				throw new RunTimeException("No property or field " + name + " in " + target.GetType());
			return field.GetValue(target);
		}
	}
}
