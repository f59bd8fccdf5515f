play(2)
