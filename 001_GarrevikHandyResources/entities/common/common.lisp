; The client's shared script functions.
(module common
	(defun open-form (id entity name)
		(gui::create-form id (thesaurus::get-topic-item (+ "resources:" entity) name))
		(gui::select-form id)
		(gui::get-form id))
)
