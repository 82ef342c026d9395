/*
 * Evaluates parsed Lisp forms. A list is a call whose head picks either a builtin from BUILTINS or
 * a user function found by name and arity. A symbol is looked up first in the module named by the
 * current context and then along the context chain, and any other value evaluates to itself.
 * Modules live in a static table keyed by name, with $USER$ as the default. When a
 * RunTimeException escapes a call, the call's name, arity and source line are added to its trace.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Garrevik.Handy.Lisp
{
	public class Interpreter  {	
	
		public const int BYTE    = 0;
		public const int SHORT   = 1;
		public const int INT     = 2;
		public const int LONG    = 3;
		public const int DOUBLE  = 4;
		public const int FLOAT   = 5;
		public const int BOOLEAN = 6;
		public const int CHAR    = 7;		
		
		/// <summary>
		/// These stay null until getInstance first runs the private constructor, so every module
		/// lookup needs the instance to exist.
		/// </summary>
		private static Module                           USER            = null;
		private static Hashtable                        MODULES	        = null;	
		private static Interpreter                      interpreter     = null;
		public  static Hashtable                        BUILTINS        = null;
		/// <summary>
		/// Maps a source name to its DebugInfo; getLineFromDebugInfo returns -1 for sources that
		/// have no entry.
		/// </summary>
		public static System.Collections.Hashtable      sourceDebugMap  = new System.Collections.Hashtable();
		public static  System.Type[]                    primitiveClasses = {typeof(byte), typeof(short), typeof(int), typeof(long), typeof(double), typeof(float), typeof(bool), typeof(char)};

		static Interpreter() 
		{
			// Builtins are shared single instances. They are checked before any user function, and
			// they receive their arguments unevaluated together with the caller's context, which
			// is what lets quote, setf and progn control evaluation.
			BUILTINS = new Hashtable() ;	
			BUILTINS["add"]		= new Badd();
			BUILTINS["and"]		= new Band();
			BUILTINS["cond"]	= new Bcond();
			BUILTINS["defun"] 	= new Bdefun();
			BUILTINS["div"]		= new Bdiv();
			BUILTINS["do"]		= new Bdo();
			BUILTINS["eq"]		= new Beq();
			BUILTINS["gt"]		= new Bgt();
			BUILTINS["gte"]		= new Bgte();
			BUILTINS["add-event-listener"] = new BhandleEvent();
			BUILTINS["if"] 		= new Bif();
			BUILTINS["lt"]		= new Blt();
			BUILTINS["lte"]		= new Blte();
			BUILTINS["module"]  = new Bmodule();
			BUILTINS["mul"]		= new Bmul();
			BUILTINS["not"]		= new Bnot();
			BUILTINS["noteq"]	= new Bnoteq();
			BUILTINS["or"]		= new Bor();
			BUILTINS["print"]	= new Bprint();
			BUILTINS["println"]	= new Bprintln();
			BUILTINS["progn"]	= new Bprogn();
			BUILTINS["return"]	= new Breturn();
			BUILTINS["setf"]	= new Bsetf();
			BUILTINS["sub"]		= new Bsub();
			BUILTINS["throw"]   = new Bthrow();
			BUILTINS["typeof"]	= new Btypeof();
			BUILTINS["make-hash-table"] = new Bhash();
			BUILTINS["gethash"] = new Bgethash();
			BUILTINS["remhash"] = new Bremhash();
			BUILTINS["clrhash"] = new Bclrhash();
			BUILTINS["get-hash-keys"] = new Bkeys();
			BUILTINS["get-hash-values"] = new Bvalues();
			BUILTINS["list"]    = new Blist();
			BUILTINS["eval"]    = new Beval();
			BUILTINS["dolist"]	= new Bdolist();
			BUILTINS["quote"]   = new Bquote();
			BUILTINS["do-with-progress-bar"] = new BprogressBar();
			BUILTINS["do-with-splash-screen"] = new BsplashScreen();
			BUILTINS["nth"] = new Bnth();
			BUILTINS["time"] = new Btime();
			BUILTINS["sort"] = new Bsort();
			BUILTINS["invoke"] = new Binvoke();
			BUILTINS["value"] = new Bvalue();
		} 
				
		private Interpreter() 
		{
			USER	= new Module("$USER$");
			MODULES = new Hashtable();
			MODULES["$USER$"] = USER;
		}

		public static Interpreter getInstance()
		{
			if (interpreter == null)
			{
				interpreter = new Interpreter();
			}
			return interpreter;
		}

		/// <summary>
		/// Evaluates each top-level form in order and returns the last value, or null for an empty
		/// list. A null context means the $USER$ module.
		/// </summary>
		public System.Object interpret(System.Object sexp,EvalContext context) 
		{
			if (context == null) 
			{
				context = USER;
			}
			System.Object result = null ;
			foreach (System.Object o in (System.Collections.ArrayList) sexp)
			{
				result = evaluateSExp(o,context);
			}
			return result;
		}

		public System.Object eval(System.String str,EvalContext context)
		{
			System.IO.StringReader reader = new System.IO.StringReader(str);
			Parser parser = new Parser(reader,"unknown.lisp");
			// Errors from strings evaluated this way report the source name "unknown.lisp".
			return interpret(parser.parse(),context);
		}

		public System.Object evalFunction(System.String func, System.Collections.ArrayList args, EvalContext context) 
		{
			// The args are already values. For a user function evaluateCall evaluates each of them
			// again, which leaves numbers, strings and other values that are not lists or symbols
			// unchanged.
			System.Collections.ArrayList form = new System.Collections.ArrayList(args == null ? 1 : args.Count + 1);
			LispObject lo = new LispObject(func);
			form.Add(lo);
			if (args != null) 
			{
				for (int i = 0; i < args.Count; i++) 
				{
					form.Add(args[i]);
				}
			}
			return evaluateCall(form,context);
		}

		public EvalContext loadLibrary(System.String source, System.IO.StreamReader reader)
		{
			Parser parser = new Parser(reader,source);
			// The cast expects the last top-level form of the source to be a module form, whose
			// value is the Module.
			return (Module) interpret(parser.parse(),null);
		}

		public System.Object evaluateSExp(System.Object sexp, EvalContext context)
		{
			if (sexp is System.Collections.ArrayList) 
			{
				return evaluateCall((System.Collections.ArrayList) sexp,context);
			} 
			System.Object result = null ;
			if (sexp is LispObject) 
			{
				LispObject obj = (LispObject) sexp;
				String keyName = obj.getName();
				// The context's module is searched before the context's own bindings, so a module
				// variable hides a local one of the same name. A name found in neither place gives
				// null.
				result = getModule(context.getName()).getVar
					(obj.getName());
				if (result == null)
				{
					result = context.getValue(keyName);
				}
			} 			
			else 
			{
				result = sexp;
			}
			return result;
		}

		public static String escapeQuotes(String str) 
		{
			int n = str.Length;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < n; i++) 
			{
				// Only double quotes are escaped: a"b becomes a\"b, and existing backslashes are
				// left alone.
				if (str[i] == '\"') 
				{
					sb.Append('\\');
				} 
				sb.Append(str[i]);
			}
			return sb.ToString();
		}

		public Module getModule(String s) 
		{
			Module m = (Module) MODULES[s];
			if (m == null)
			{
				throw new RunTimeException("Module " + s + " not found!");
			}
			return m;
		}

		public void importModule(String s, Module module)
		{
			Module imported = (Module) MODULES[s];
			if (imported == null)
			{
				throw new RunTimeException("Module " + s + " not found!");
			}
			module.importModule(imported.getName());
		}

		public void addModule(EvalContext m) 
		{
			// A module whose name is already in the table replaces the earlier one.
			MODULES[(m.getName())] = m;
		}

		public System.Object evaluateCall(System.Collections.ArrayList sexp,EvalContext context)
		{
			Function f  = null;
			try
			{	
				LispObject lo = (LispObject) sexp[0];
				String funName      = lo.getName();
				String moduleName  = lo.getModule();		
				EvalContext callContext;

				Object fun = BUILTINS[funName];
				if (fun != null)
				{
					f = (Function) fun;
					ArrayList args = cdr(sexp);
					f.verifyArguments(args);
					return f.getValue(args,context);
				}
				
				// User functions are keyed by name@arity, so (f a b) looks up "f@2", and functions
				// with the same name but different arities are separate.
				funName = funName + "@" + (sexp.Count - 1);
				// A module-qualified call runs in a fresh child of that module. Otherwise the
				// function is sought along the caller's context chain and then in the modules the
				// caller's module imports.
				if (moduleName != null)
				{
					Module module = getModule(moduleName);
					f = (Function) module.getValue(funName);
					if (f == null)
					{
						throw new System.Exception("Reference to undefined function: " + moduleName + "::" + funName );
					}
					callContext = new EvalContext(module);
				}
				else
				{
					f = (Function) context.getValue(funName);
					if (f != null)
					{
						// The call context is a child of the caller's module, not of the caller's
						// context, so the callee does not see the caller's locals.
						callContext = new EvalContext(getModule(context.getName()));
					}
					else
					{
						Object[] objs = findImportedFunction(funName, getModule(context.getName()));
						if (objs == null)
						{
							throw new System.Exception("Reference to undefined function: " + funName);
						}
						f = (Function)  objs[0];
						callContext  = new EvalContext((Module) objs[1]);
					}
				}
				// User functions, unlike builtins, receive their arguments already evaluated in
				// the caller's context.
				ArrayList funArgs = new ArrayList(sexp.Count - 1);
				for (int i = 1; i < sexp.Count; i++)
				{
					funArgs.Add(this.evaluateSExp(sexp[i],context));
				}
				f.verifyArguments(funArgs);
				return f.getValue(funArgs,callContext);

			}
			catch (RunTimeException re)
			{
				LispObject lo = (LispObject) sexp[0];
				String funcName = lo.getName();
				if (f == null)
				{	
					// A failure before any function was resolved is rethrown without a trace
					// entry.
					throw re;
				}
				int lineno = Interpreter.getLineFromDebugInfo(lo);
				if ( lineno == -1 )
				{
					lineno = lo.getLineno();
				}
				
				re.addTrace(context.getName(),funcName  , sexp.Count - 1, lineno, lo.getSourceName());
				throw re;
			}
			catch (Exception e)
			{
				// Other exceptions, such as undefined functions or failed casts, are wrapped here,
				// so the enclosing calls' handlers add their own trace entries.
				throw new RunTimeException( e.Message, e );
			}			
		}

		private Object[] findImportedFunction(String name,Module module)
		{
			// The first imported module that defines the name@arity wins, in the enumeration order
			// of the Hashtable.
			foreach(String n in module.modules.Keys)
			{
				Module imported = getModule(n);
				Function f = (Function) imported.getValue(name);
				if (f != null)
				{
					return new Object[]{f,imported};
				}
			}
			return null;
		}

		private int getPrimitiveIndex(Type type)
		{
			for (int i = 0; i < primitiveClasses.Length; i++)
			{
				if (type == primitiveClasses[i])
				{
					return i;
				}
			}
			return -1;
		}

		public bool isPrimitive(Type type)
		{
			return getPrimitiveIndex(type) != -1;
		}

		public System.Type getPrimitiveType(Type type)
		{
			 int index = getPrimitiveIndex(type);
			// A type outside primitiveClasses gives index -1, and this access then throws.
			return primitiveClasses[index];
		}

		public bool isPrimitiveCastable(object source,Type type)
		{
			int index = getPrimitiveIndex(type);
			if ((index >= BYTE && index <= FLOAT) && (source is decimal))
			{
				return true;
			}
			if (index == BOOLEAN && source is bool)
			{
				return true;
			}
			if (index == CHAR && source is String)
			{
				return true;
			}
			return false;
		}

		public object castToPrimitive(object source, Type type)
		{
			// Returns null when the source is not the kind the type needs or the type is not
			// primitive. Numeric conversions truncate and throw on overflow, so 300 to byte
			// throws. A string yields its first character and fails when the string is empty.
			switch (getPrimitiveIndex(type))
			{
				case BYTE:
					if (source is decimal)
					{
						return decimal.ToByte((decimal) source);
					}
					break;
				case SHORT:
					if (source is decimal)
					{
						return decimal.ToInt16((decimal) source);
					}
					break;
				case INT:
					if (source is decimal)
					{
						return decimal.ToInt32((decimal) source);
					}
					break;
				case LONG:
					if (source is decimal)
					{
						return decimal.ToInt64((decimal) source);
					}
					break;
				case DOUBLE:
					if (source is decimal)
					{
						return decimal.ToDouble((decimal) source);
					}
					break;
				case FLOAT:
					if (source is decimal)
					{
						return decimal.ToSingle((decimal) source);
					}
					break;
				case BOOLEAN:
					if (source is bool)
					{
						return source;
					}
					break;
				case CHAR:
					if (source is String)
					{
						return ((String)source)[0];
					}
					break;
			}
			return null;
		}

		public static ArrayList cdr(ArrayList list) 
		{
			return sublist(list,1);
		}

		public static ArrayList ccdr(ArrayList list) 
		{
			return sublist(list,2);
		}

		/// <summary>
		/// Copies the elements from spos to the end into a new list, so cdr of (f a b) is (a b) and
		/// ccdr is (b). A start past the end gives an empty list.
		/// </summary>
		public static ArrayList sublist(ArrayList list, int spos) 
		{
			ArrayList rest = new ArrayList();
			for (int i = spos; i < list.Count;i++) 
			{
				rest.Add(list[i]);
			}
			return rest;
		}

		public static int getLineFromDebugInfo(LispObject lo)
		{
			
			String sourceName       = lo.getSourceName();
			if (sourceName == null)
			{
				return -1;
			}
			DebugInfo debugInfo       = sourceDebugMap[sourceName] as DebugInfo;
			if (debugInfo == null)
			{
				return -1;
			}
			return debugInfo.getLineNumber(lo.offset);
		}
	}
}
