Hello [name]
