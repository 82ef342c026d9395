using System;
using System.ComponentModel;
using System.Windows.Forms;
using Garrevik.Handy.Text;

namespace Garrevik.Handy.Gui {
	/**
	 * The {@code MaskTextBox} is a {@link TextBox} 
	 * that accepts only valid input. This class uses a
	 * {@link Validator} 
	 * to check if the input is valid.
	 * Additionaly the {@code MaskTextBox}
	 * formats user input when control loses focus.
	 * 
	 * @see Validator
	 * @see TextBox
	 */
	public class MaskTextBox : TextBox {	
		public  MaskTextBox(Validator v) {
			validator = v;
			MaxLength = 0; // infinite
		}
		
		/**
		 * Sets this {@code MaskTextBox}'s validator
		 */		 
		public void SetValidator(Validator validator) {
			this.validator = validator;
			MaxLength = 0; // infinite
		}

		
		/**
		 * Handles the event when user types a character.
		 * This method determines if the change needs formating.
		 */
		protected override void OnKeyPress(KeyPressEventArgs e) {
			base.OnKeyPress(e);
			if(e.KeyChar != (char)8 // if backspace
				&& char.IsControl(e.KeyChar)) {
				return;
			}

			if(ReadOnly) {
				e.Handled = true;
				return;
			}
			
			String newText = Text;
			if(e.KeyChar == (char)8) { // backspace is pressed
				if(newText.Length == 0) { // if there are no characters in the textbox
					return; // do nothing
				}
	
				if(SelectionLength > 0) {	// select length is greater than 0
					newText = newText.Remove(SelectionStart, SelectionLength); // remove the chars in the selection
				}
				else {	// selection length is 0
					if(SelectionStart == 0) { // if the caret is at the start of the textbox - do nothing
						return;
					}
	
					newText = newText.Remove(SelectionStart - 1, 1);
				}
			}
			else {
				newText = newText.Remove(SelectionStart, SelectionLength);
				newText = newText.Insert(SelectionStart, new String(e.KeyChar, 1)); // insert typed char
				
				if (validator != null && validator.IsValid(newText)) {
					newText = validator.Format(newText);
					if (null != newText) {
						int saveCaretPos = SelectionStart;
						Text = newText;
						SelectionStart = ++saveCaretPos;
						SelectionLength = 0;
					}

					e.Handled = true;
				}
			} 


			if (validator != null && !validator.IsValid(newText)) {
				e.Handled = true;
			}
		} 
		
		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e) {
			base.OnKeyUp(e);
		}
		
		protected override void OnTextChanged(EventArgs e) {
			base.OnTextChanged(e);
		}
		
		protected override void OnEnabledChanged(EventArgs e) {
			base.OnEnabledChanged(e);
		}
		
		/**
		 * Handles the event when control loses focus.
		 * This method formats the input field.
		 */
		protected override void OnLostFocus(EventArgs e) {
			if(validator == null) {
				return;
			}
		
			String newText = Text;
				
			newText = validator.Format(newText);
			if (newText != null) {
				Text = newText;
			} else {
				SelectAll();
				Focus();
			}
			
			Invalidate();
		}
		
		protected void OnValidating(Object sender, CancelEventArgs e) {
			if (validator != null && !validator.IsValid(Text)) {
				e.Cancel = true;
			}
		}		
		
		private Validator validator;
	}
}
