# Master Spark (SpellType 1, aimed with a click): 50 damage to the enemy units around the chosen place.
import clr
clr.AddReference("Boushuen")
from DorsaNia.Game.Main import Ability

class Spell(Ability):
    def Init(self):
        self.u.SpellTime = 1
    def PreUpdate(self):
        pass
    def StatusEffect(self):
        pass
    def Update(self):
        for t in self.MUnit.Units:
            if t.pnum != self.u.pnum and t.DeathTime == 0 and (t.PositionX - self.TargetX) ** 2 + (t.PositionY - self.TargetY) ** 2 < 96 ** 2:
                t.HP -= 50

def SpellCard():
    return Spell()
