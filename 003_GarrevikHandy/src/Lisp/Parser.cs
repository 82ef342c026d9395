/*
 * Turns scanner tokens into nested ArrayLists of values and LispObjects. parse reads top-level
 * expressions until end of input, and parseSExp handles the quote prefix and stamps line numbers.
 * parseValue maps each token to a number, string, boolean, null, symbol, operator symbol or
 * sublist. Lists recurse through parseSExp, so ')' comes back as a marker that ends the enclosing
 * list.
 */
using System;
using System.Collections;
using System.IO;
using Garrevik.Handy.Lisp;

namespace Garrevik.Handy.Lisp
{
    public class Parser
    {
        /// <summary>
        /// Negative codes cannot equal a character token, which the switch compares against literal
        /// characters such as '('.
        /// </summary>
        private const int EOF_TOKEN = -1;
        private const int NUMBER_TOKEN = -2;
        private const int WORD_TOKEN = -3;
        /// <summary>
        /// Sentinels compared by reference, so no parsed value can be mistaken for them.
        /// </summary>
        private static readonly Object END_OF_FILE = new Object();
        private static readonly Object END_OF_LIST = new Object();
        private Scanner scanner;
        private string sourceName;

        public Parser (TextReader reader, string sourceName)
        {
    	scanner = new Scanner (reader);
	    this.sourceName = sourceName;
    }

        public Object parse ()
        {
		ArrayList list = new ArrayList();
		try
		{
			Object o;
			while( (o = parseSExp()) != END_OF_FILE )
			    list.Add(o);
		    return list;
		}
		catch (Exception e)
		{
		    // Every failure, including an inner ParseException, is rewrapped with the current
		    // scanner line and an empty token.
		    throw new Garrevik.Handy.Lisp.ParseException("Exception: "+e, scanner.lineno(), "");
		}
	}

        public Object parseSExp ()
        {
		int nextToken = scanner.nextToken();
		Object ret=null;

    	// A quoted word such as 'x becomes the two-element list (quote x).
    	if(nextToken == '\'')
		{
		    ArrayList arr = new ArrayList();
		    arr.Add (new LispObject("quote"));
		    ret = parseValue ();
		    arr.Add (ret);
		    ret = arr;
		}
		else
		{
		    scanner.pushBack();
		    ret = parseValue ();		    
		}

		if( ret is LispObject )
		{
		    ((LispObject)ret).setLineno (scanner.lineno());
		}
	
    	return ret;
    }

        private Object parseValue ()
        {
		int nextToken = scanner.nextToken ();
		switch (nextToken)
	{
	    case EOF_TOKEN:
		    return END_OF_FILE;

	    case NUMBER_TOKEN:
		    return scanner.nval;

	    case WORD_TOKEN:
		    if (scanner.sval == "nil" )
		    {
		        return null;
		    }
		    else if (scanner.sval == "true" || scanner.sval == "#true")
		    {
			return true;
		    }
		    else if (scanner.sval == "false" || scanner.sval == "#false")
		    {
			return false;
		    }
		else
		{
			string text = scanner.sval;
			int offset = scanner.getOffset ();
			int following = scanner.nextToken ();
			// A word followed by '::' is module-qualified: 'math::sin' yields a LispObject named
			// 'sin' with module 'math', keeping the offset of 'math'.
			if (following == ':')
			{
			following = scanner.nextToken ();
			if (following == ':')
			{
			    following = scanner.nextToken ();
			    LispObject moduleRet = new LispObject (scanner.sval);
			    moduleRet.setModule (text);
			    moduleRet.setOffset (offset);
			    moduleRet.setSourceName (sourceName);
			    return moduleRet;
			} else
			{
			    scanner.pushBack ();
			}
			}

			scanner.pushBack ();
			LispObject ret = new LispObject (text);
			ret.setOffset (offset);
			ret.setSourceName (sourceName);
			return ret;
		}

	case '"':
	    return scanner.sval;

	case '$':
	    return new LispObject (scanner.sval);

	case '(':
	    {
		ArrayList list = new ArrayList();
		Object o2;
		// Reads elements until the ')' marker; for '(+ 1 2)' the result is a list of the 'add'
		// symbol and the two numbers.
		while ((o2 = parseSExp ()) != END_OF_FILE && !(o2 == END_OF_LIST))
		    list.Add (o2);
		if (o2 == END_OF_FILE)
		    throw new Garrevik.Handy.Lisp.ParseException ("Premature end of sexp." + scanner.lineno (), scanner.lineno (), "");
		return list;
	    }

	case ')':
	    return END_OF_LIST;

	case '+':
	    return new LispObject ("add");

	case '&':
	    return new LispObject ("and");

	// Two-character operators read one token ahead and push it back when it is not '=', so '!='
	// gives noteq and '!x' gives not followed by x.
	case '!':
    	{

	    int following = scanner.nextToken ();
	    if (following == '=')
		{
		    return new LispObject ("noteq");
		}
	    scanner.pushBack ();
	    return new LispObject ("not");
	}

	case '-':{
	    return new LispObject ("sub");

	}
	case '*':{
	    return new LispObject ("mul");

        }

	case '|':{
	    return new LispObject ("or");

	}

	case '^':{

	    return new LispObject ("invoke");

 	}

	case '@':{
	    return new LispObject ("value");

	}

	case '\\':{
	    return new LispObject ("div");
    }
	case '=':{

	    return new LispObject ("eq");

	}
	case '<':{

	    int following = scanner.nextToken ();
	    if (following == '=')
	    {
		return new LispObject ("lte");

	    } else
	    {
		scanner.pushBack ();
		return new LispObject ("lt");
	    }
	}
	case '>':{
	    {
		int following =scanner.nextToken();
		if(following =='=')
		{
		    return new LispObject("gte");
		}
		else
		{
		    scanner.pushBack();
		    return new LispObject("gt");
		}
	    }	    
    }
  }

		// Reached by any token the switch does not return for; the message joins the line number
		// and the token code.
		throw new Garrevik.Handy.Lisp.ParseException ("Invalid token."
					     + scanner.lineno () + nextToken,
					     scanner.lineno (),
					     nextToken.ToString ());
}
    }
}
