(module demo
	(defun greet (name) (+ "Здравствуйте, " name))
)
