/*
 * Codes a list of game IDs as one byte using sixteen stored slots of forty IDs each, and expands
 * such codes back. ConvertDatatoDiff handles two cases. For a list already held in a slot it
 * returns 17–32 and clears the caller's copy. Otherwise it stores the list in a free slot and
 * returns 1–16. ConvertDifftoData mirrors both cases, and DecreaseLock counts down each slot's
 * 30-call lock.
 */
namespace DorsaNia.Game {
    public class DataDiff
    {

        private const int MAX = 16;

        // 16はMAX
        private int[][] DiffID = new int[MAX][];
        private int[] count = new int[MAX];
        private int[] locking = new int[MAX];

        public DataDiff() {

            for(int i = 0; i < DiffID.Length; i++) {
                DiffID[i] = new int[40];
            }
        }


        public void DecreaseLock() {
            for(int i = 0; i < locking.Length; i++) {
                if(locking[i] > 0) locking[i]--;
            }
        }


        public byte ConvertDatatoDiff(ref short IDUsed, ref int[] GameID) {

            byte diffID = 0;

            // Lists of fewer than three IDs are left uncoded and give 0.
            if(IDUsed < 3) return 0;

            for(int i = 0; i < MAX; i++) {
                for(int a = 0; a < GameID.Length; a++) {
                    if(DiffID[i][a] != GameID[a]) break;
                    if(a == GameID.Length-1) {
                        // Slot 3 gives 3 + 16 + 1 = 20, which keeps match codes above the new-slot
                        // range 1–16.
                        diffID = (byte)(i + MAX + 1);
                        count[i]++;

                        locking[i] = 30;
                        IDUsed = 0;
                        for(int b = 0; b < GameID.Length; b++) {
                            GameID[b] = -1;
                        }

                        return diffID;
                    }
                }
            }

            for(int i = 0; i < MAX; i++) {
                // A slot is claimed only when its match count and its lock are both spent; slot 0
                // gives code 1.
                if(count[i] <= 0 && locking[i] <= 0) {
                    count[i] = 1; locking[i] = 30;
                    diffID = (byte)(i + 1);

                    for(int a = 0; a < DiffID[i].Length; a++) {
                        DiffID[i][a] = -1;
                    }

                    for(int a = 0; a < IDUsed; a++) {
                        DiffID[i][a] = GameID[a];
                    }

                    return diffID;
                }else
                if(i == MAX-1) {
                    // With no free slot, every count drops by one and the scan restarts, which
                    // frees the least-matched unlocked slot first; if all slots are locked, 0 is
                    // returned.
                    i = -1;
                    int count = 0;
                    for(count = 0; count < MAX; count++) this.count[count]--;
                    bool full = true;
                    for(int a = 0; a < MAX; a++) {
                        if(locking[a] <= 0) full = false;
                    }
                    if(full) return 0;
                }
            }
            return 0;


        } // byte ConvertDatatoDiff



        public void ConvertDifftoData(byte Diffnum,ref short IDUsed, ref int[] GameID ) {


            if(Diffnum == 0) return;

            if(Diffnum > 0 && Diffnum <= MAX) {
                // Codes 1–16 store the caller's list in that slot.
                Diffnum--;
                for(int i = 0; i < DiffID[Diffnum].Length; i++) {
                    DiffID[Diffnum][i] = GameID[i];
                }

            } else if(Diffnum > MAX) {
                // Codes 17–32 select slots 0–15, and IDUsed becomes the count of non-negative
                // entries.
                Diffnum -= MAX + 1;
                IDUsed = 0;
                for(int i = 0; i < DiffID[Diffnum].Length; i++) {

                    if(DiffID[Diffnum][i] >= 0) {
                        GameID[i] = DiffID[Diffnum][i];
                        IDUsed++;
                    } else {
                        GameID[i] = -1;
                    }
                }

            }
        }//void ConvertDifftoData


    } // class DataDiff
}
