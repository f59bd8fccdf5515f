# Musou Fuuin (SpellType 0, used at once): for 3 seconds, 10 damage a second to the enemy units around the caster.
import clr
clr.AddReference("Boushuen")
from DorsaNia.Game.Main import Ability

class Spell(Ability):
    def Init(self):
        self.u.SpellTime = 90
    def PreUpdate(self):
        pass
    def StatusEffect(self):
        pass
    def Update(self):
        if self.AbilityTime % 30 == 0:
            for t in self.MUnit.Units:
                if t.pnum != self.u.pnum and t.DeathTime == 0 and (t.PositionX - self.u.PositionX) ** 2 + (t.PositionY - self.u.PositionY) ** 2 < 96 ** 2:
                    t.HP -= 10

def SpellCard():
    return Spell()
