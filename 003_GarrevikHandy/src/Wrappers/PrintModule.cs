/*
 * The script module "print": printing over the PCL graphics engine: a new job, pages, text, lines,
 * rectangles, circles, fonts and wrapped text boxes; finishing the job sends its PCL stream to the
 * printer, here the file named by the client property "printer.file" (by default printer.pcl in the
 * program's folder).
 */
using System;
using System.Collections;
using System.IO;
using Garrevik.Handy.Lisp;
using Garrevik.Handy.Print;
using Garrevik.Handy.Util;

namespace Garrevik.Handy.Wrappers
{
	public class PrintModule : Module
	{
		public PrintModule() : base("print")
		{
			addValue("new-job@0", new PrintAccessor(PrintAccessor.NEW_JOB));
			addValue("new-page@0", new PrintAccessor(PrintAccessor.NEW_PAGE));
			addValue("draw-string@3", new PrintAccessor(PrintAccessor.DRAW_STRING));
			addValue("draw-line@4", new PrintAccessor(PrintAccessor.DRAW_LINE));
			addValue("draw-rect@4", new PrintAccessor(PrintAccessor.DRAW_RECT));
			addValue("draw-circle@3", new PrintAccessor(PrintAccessor.DRAW_CIRCLE));
			addValue("set-font@3", new PrintAccessor(PrintAccessor.SET_FONT));
			addValue("text-box@6", new PrintAccessor(PrintAccessor.TEXT_BOX));
			addValue("finish-job@0", new PrintAccessor(PrintAccessor.FINISH_JOB));
		}
	}

	public class PrintAccessor : Accessor
	{
		public const int NEW_JOB = 1;
		public const int NEW_PAGE = 2;
		public const int DRAW_STRING = 3;
		public const int DRAW_LINE = 4;
		public const int DRAW_RECT = 5;
		public const int DRAW_CIRCLE = 6;
		public const int SET_FONT = 7;
		public const int TEXT_BOX = 8;
		public const int FINISH_JOB = 9;

		public const string PRINTER_FILE = "printer.file";

		private readonly int fn;

		public PrintAccessor(int fn)
		{
			this.fn = fn;
		}

		/// <summary>
		/// Convert.ToInt32 rounds a script decimal to the nearest integer, half to even (2.5 gives
		/// 2, 3.5 gives 4), and turns nil into 0.
		/// </summary>
		static int intArg(ArrayList sexp, int i)
		{
			return Convert.ToInt32(sexp[i]);
		}

		public override object evaluate(Interpreter interp, ArrayList sexp, EvalContext context)
		{
			// new-job starts a fresh engine and, having no case below, returns nil; every other
			// function works on the current engine, so new-job has to come first.
			PclGraphicsEngine engine = fn == NEW_JOB ? PclGraphicsEngine.NewInstance() : PclGraphicsEngine.GetInstance();
			switch (fn)
			{
				case NEW_PAGE:
					engine.NewPage();
					break;
				case DRAW_STRING:
					engine.DrawString(sexp[0] == null ? null : sexp[0].ToString(), intArg(sexp, 1), intArg(sexp, 2));
					break;
				case DRAW_LINE:
					engine.DrawLine(intArg(sexp, 0), intArg(sexp, 1), intArg(sexp, 2), intArg(sexp, 3));
					break;
				case DRAW_RECT:
					engine.DrawRect(intArg(sexp, 0), intArg(sexp, 1), intArg(sexp, 2), intArg(sexp, 3));
					break;
				case DRAW_CIRCLE:
					engine.Circle(intArg(sexp, 0), intArg(sexp, 1), intArg(sexp, 2));
					break;
				case SET_FONT:
					engine.SetFont((string) sexp[0], intArg(sexp, 1), intArg(sexp, 2));
					break;
				case TEXT_BOX:
					// The engine's result is converted to decimal, the type Scanner gives script
					// numbers, so scripts can compute with it.
					return (decimal) engine.Textbox(intArg(sexp, 0), intArg(sexp, 1), intArg(sexp, 2), intArg(sexp, 3),
						sexp[4] == null ? "" : sexp[4].ToString(), intArg(sexp, 5));
				case FINISH_JOB:
				{
					// A missing "printer.file" property falls back to printer.pcl in the folder
					// that Config.GetBaseDir gives.
					string file = ClientProperties.Instance.getProperty(PRINTER_FILE, Path.Combine(Config.GetBaseDir(), "printer.pcl"));
					MemoryStream stream = engine.Finish();
					// FileMode.Create overwrites an existing file, and WriteTo copies the whole
					// buffer whatever the stream's position.
					using (FileStream output = new FileStream(file, FileMode.Create))
						stream.WriteTo(output);
					// The path written to goes back to the script.
					return file;
				}
			}
			return null;
		}
	}
}
