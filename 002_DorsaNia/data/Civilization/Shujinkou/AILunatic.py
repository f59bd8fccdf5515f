civ.CheatResource(20, 10, 10, 0)
play(4)
