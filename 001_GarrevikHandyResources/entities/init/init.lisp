; The first screen: shown by the frame until it is closed, which ends the client.
(module init
	(import-module common)
	(defun init ()
		(common::open-form "init" "init" "init")
		(gui::show-frame))
)
