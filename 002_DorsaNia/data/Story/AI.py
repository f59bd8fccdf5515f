# ƒXƒg[ƒŠ[‚Ì“G: •º‚ª‚»‚ë‚¦‚ÎU‚ß‚Ä‚­‚é
if civ.UnitAttackerCount() >= 6 and civ.time > 300:
    civ.Attack()
