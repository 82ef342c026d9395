; Printing an opened document (a Content): its type as the title with a line under it, then each
; field as "description: value" (the field's name when it has no description) wrapped in a box.
(module printing
	(defun print-document (content)
		(print::new-job)
		(print::set-font "Arial" 1 14)
		(print::draw-string (^ content getType) 40 50)
		(print::draw-line 40 58 550 58)
		(print::set-font "Courier" 0 10)
		(setf y 66)
		(dolist (name (^ content keys))
			(progn
				(setf desc (^ content getDescription name))
				(if (= desc "") (setf desc name))
				(setf y (+ y (print::text-box 48 y 494 0 (+ desc ": " (^ content Get name)) 0)))))
		(print::draw-rect 40 62 510 (- y 58))
		(print::finish-job))
)
