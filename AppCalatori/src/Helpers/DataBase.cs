/*
 * Keeps the app's local data in one SQLite database opened through a single async connection. The
 * constructor creates all eighteen tables up front, and the rest of the class is grouped by table,
 * mostly as get, save, delete-one and delete-all methods. Save methods either update or insert.
 * Most check a key field on the item, while the colet-related saves first look up an existing row.
 * Reads build fresh lists or ObservableCollections, so changes to them reach the database only
 * through a save call. A few reads also add derived data: GetSoferiByFP fills in colour and
 * driving time from Condus rows, and GetCalatoriByCode converts its two dates to local time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace AppCalatori.Helpers
{
    /// <summary>
    /// Callers are expected to create one instance for a database path and use its methods. Every
    /// method works on the shared connection, and none of them opens or closes it.
    /// </summary>
    public class DataBase
    {
        /// <summary>
        /// Assigned only in the constructor and never replaced, so every method shares this
        /// connection. If the SQLiteAsyncConnection constructor throws, the field stays null.
        /// </summary>
        readonly SQLiteAsyncConnection database;

        /// <summary>
        /// Builds the connection and makes sure every table exists before any other method runs.
        /// Any exception is caught here, so the caller still gets an instance even when setup
        /// failed part way.
        /// </summary>
        public DataBase(string dbPath)
        {
            try
            {
                // The connection has to exist before the table steps, since each of them calls
                // through it.
                database = new SQLiteAsyncConnection(dbPath);
                // Each Wait blocks the constructor until that table has been created if it was
                // missing. The tables are handled one after another, and an exception at any step
                // skips every later table because the catch wraps the whole block.
                database.CreateTableAsync<Utilizatori>().Wait();
                database.CreateTableAsync<FoaieParcurs>().Wait();
                database.CreateTableAsync<Localitati>().Wait();
                database.CreateTableAsync<BiletEmis>().Wait();
                database.CreateTableAsync<Ticket>().Wait();
                database.CreateTableAsync<Soferi>().Wait();
                database.CreateTableAsync<Condus>().Wait();
                database.CreateTableAsync<Calatori>().Wait();
                database.CreateTableAsync<TariColetarie>().Wait();
                database.CreateTableAsync<JudeteColetarie>().Wait();
                database.CreateTableAsync<LocalitatiColetarie>().Wait();
                database.CreateTableAsync<AutoColetarie>().Wait();
                database.CreateTableAsync<SoferColetarie>().Wait();
                database.CreateTableAsync<DateColete>().Wait();
                database.CreateTableAsync<FirmaColet>().Wait();
                database.CreateTableAsync<SaveAddColet>().Wait();
                database.CreateTableAsync<GreutateAWB>().Wait();
                database.CreateTableAsync<PredareColet>().Wait();
            }
            catch(Exception Ex)
            {
                // Only the message is written to the console, and the constructor then returns
                // normally. Callers cannot tell from the instance that some tables may not have
                // been created.
                Console.WriteLine(Ex.Message);
            }                      
        }

        #region Utilizatori

        /// <summary>
        /// Returns the first stored user row, or null when the table is empty. The save method
        /// below keeps at most one row here, so "first" is simply the current user.
        /// </summary>
        public Task<Utilizatori> GetUtilizator()
        {
            return database.Table<Utilizatori>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Replaces the stored user: every existing row is deleted one by one, then the new item is
        /// inserted. The returned number is the count of rows InsertAsync added.
        /// </summary>
        public async Task<int> SaveUtilizatoriAsync(Utilizatori item)
        {
            try
            {
                var allItems = await database.Table<Utilizatori>().ToListAsync();

                foreach (Utilizatori itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }
            catch { }

            // This insert still runs when reading or deleting the old rows threw, because that
            // exception is ignored by the empty catch above.
            return await database.InsertAsync(item);
        }

        /// <summary>
        /// Clears the user table row by row. It returns true when every delete finished and false
        /// on the first exception, in which case the rows already deleted stay deleted.
        /// </summary>
        public async Task<bool> DeleteUtilizatoriAsync()
        {
            try
            {
                var allItems = await database.Table<Utilizatori>().ToListAsync();

                foreach (Utilizatori itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region FoaieParcurs

        /// <summary>
        /// Wraps every stored FoaieParcurs row in a new ObservableCollection. Adding to or removing
        /// from that collection does not touch the table.
        /// </summary>
        public async Task<ObservableCollection<FoaieParcurs>> GetFoaieParcurs()
        {
            return new ObservableCollection<FoaieParcurs>(await database.Table<FoaieParcurs>().ToListAsync());
        }

        /// <summary>
        /// Looks up a FoaieParcurs by its NrFP text and returns the first match, or null when none
        /// matches.
        /// </summary>
        public async Task<FoaieParcurs> GetFoaieParcursByFP(string id)
        {
            return await database.Table<FoaieParcurs>().Where(rs => rs.NrFP == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Chooses update or insert from IDMobile. For example, an item with IDMobile 0 is
        /// inserted, while one with IDMobile 7 is passed to UpdateAsync, which writes over the row
        /// with the same primary key and returns the number of rows changed (0 if no such row
        /// exists).
        /// </summary>
        public async Task<int> SaveFoaieParcurs(FoaieParcurs item)
        {
            if (item.IDMobile > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteFoaieParcurs(FoaieParcurs item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Reads the whole table and then deletes each row with its own DeleteAsync call. Each row
        /// is removed in a separate statement, so an exception part way leaves the remaining rows
        /// in place.
        /// </summary>
        public async Task<int> DeleteAllFoaieParcurs()
        {
            var allItems = await database.Table<FoaieParcurs>().ToListAsync();

            if (allItems != null)
            {
                foreach (FoaieParcurs itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            // The result is 0 whatever the number of rows removed, so it cannot be used as a
            // count.
            return 0;
        }

        #endregion

        #region Localitati

        public async Task<List<Localitati>> GetLocalitati()
        {
            return await database.Table<Localitati>().ToListAsync();
        }

        /// <summary>
        /// Looks up a locality by LocalitateID, which is separate from IDMobile, the field
        /// SaveLocalitati uses. The result is null when nothing matches.
        /// </summary>
        public async Task<Localitati> GetLocalitatiByID(int id)
        {
            return await database.Table<Localitati>().Where(rs => rs.LocalitateID == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Same update-or-insert rule as SaveFoaieParcurs: a positive IDMobile means update,
        /// otherwise insert.
        /// </summary>
        public async Task<int> SaveLocalitati(Localitati item)
        {
            if (item.IDMobile > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteLocalitati(Localitati item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Same row-by-row clearing as DeleteAllFoaieParcurs, and it also always returns 0.
        /// </summary>
        public async Task<int> DeleteAllLocalitati()
        {
            var allItems = await database.Table<Localitati>().ToListAsync();

            if (allItems != null)
            {
                foreach (Localitati itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region BiletEmis

        public async Task<List<BiletEmis>> GetBiletEmis()
        {
            return await database.Table<BiletEmis>().ToListAsync();
        }

        /// <summary>
        /// Returns every issued ticket whose FParcurs matches the given text. The result is an
        /// empty list when none match.
        /// </summary>
        public async Task<List<BiletEmis>> GetBiletEmisByIdFP(string id)
        {
            return await database.Table<BiletEmis>().Where(rs => rs.FParcurs == id).ToListAsync();
        }

        /// <summary>
        /// Selects the issued tickets whose trimis flag is false.
        /// </summary>
        public async Task<List<BiletEmis>> GetBiletEmisNetrimis()
        {
            return await database.Table<BiletEmis>().Where(rs => rs.trimis == false).ToListAsync();
        }

        /// <summary>
        /// Unlike the Foaie and Localitati saves, this one keys on ID: a positive ID means update,
        /// and zero or a negative ID means insert.
        /// </summary>
        public async Task<int> SaveBiletEmis(BiletEmis item)
        {

            if (item.ID > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteBiletEmis(BiletEmis item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> DeleteAllBiletEmis()
        {
            var allItems = await database.Table<BiletEmis>().ToListAsync();

            if (allItems != null)
            {
                foreach (BiletEmis itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region Ticket

        public async Task<List<Ticket>> GetTicket()
        {
            return await database.Table<Ticket>().ToListAsync();
        }

        /// <summary>
        /// Overloads GetTicket with a text argument. It returns the first Ticket whose FParcurs
        /// equals that text, or null when none does.
        /// </summary>
        public async Task<Ticket> GetTicket(string id)
        {
            return await database.Table<Ticket>().Where(rs => rs.FParcurs == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Same ID-based update-or-insert rule as SaveBiletEmis.
        /// </summary>
        public async Task<int> SaveTicket(Ticket item)
        {
            if (item.ID > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteTicket(Ticket item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> DeleteAllTicket()
        {
            var allItems = await database.Table<Ticket>().ToListAsync();

            if (allItems != null)
            {
                foreach (Ticket itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region Soferi

        public async Task<List<Soferi>> GetSoferi()
        {
            return await database.Table<Soferi>().ToListAsync();
        }

        /// <summary>
        /// Returns the drivers of one FP together with two derived fields that exist only on the
        /// returned objects. BkcColor is green if the driver has any Condus row for this FP and red
        /// otherwise. TimpCondus is the total length of that driver's finished Condus rows. Neither
        /// value is written back unless the caller saves the driver.
        /// </summary>
        public async Task<ObservableCollection<Soferi>> GetSoferiByFP(string NrFP)
        {
            List<Soferi> listData = await database.Table<Soferi>().Where(rs => rs.FPP == NrFP).ToListAsync();

            // Loaded once before the loop and reused for every driver's colour check.
            // GetCondusByFPEnded filters only on FPP, so it includes both open and finished rows.
            List<Condus> inregistrariCondus = await GetCondusByFPEnded(NrFP);

            foreach (var oneData in listData)
            {
                // Red is set first so that a driver with no matching Condus row keeps it.
                oneData.BkcColor = "#d63031";
                // Matches on CNP rather than on the driver's ID. Any single Condus row for this FP
                // with the same CNP turns the colour green.
                if (inregistrariCondus.Where(rs => rs.SoferCNP == oneData.CNP).FirstOrDefault() != null)
                {
                    oneData.BkcColor = "#1dd1a1";
                }

                // Runs one query per driver and keeps only rows whose EndDrive is set. A row still
                // holding DateTime.MinValue has not ended, so it adds nothing to the total.
                List<Condus> lstCond = await database.Table<Condus>().Where(c => c.FPP == NrFP && c.SoferCNP == oneData.CNP && c.EndDrive != DateTime.MinValue).ToListAsync();

                double totalSecCondus = 0;
                foreach (Condus condus in lstCond)
                {
                    // For example, two rows from 08:00 to 10:30 and from 11:00 to 12:15 give 9000
                    // and 4500 seconds. That makes a total of 13500 seconds, which becomes a
                    // TimeSpan of 3 hours 45 minutes.
                    TimeSpan ts = condus.EndDrive - condus.StartDrive;
                    totalSecCondus += ts.TotalSeconds;
                }

                // When a driver has no finished rows, totalSecCondus stays 0, so TimpCondus is
                // TimeSpan.Zero.
                oneData.TimpCondus = TimeSpan.FromSeconds(totalSecCondus);
            }

            return new ObservableCollection<Soferi>(listData);
        }

        /// <summary>
        /// Returns the same drivers as GetSoferiByFP but leaves BkcColor and TimpCondus untouched
        /// and runs no Condus queries.
        /// </summary>
        public async Task<List<Soferi>> GetSoferiByFPOnly(string NrFP)
        {
            return await database.Table<Soferi>().Where(rs => rs.FPP == NrFP).ToListAsync();
        }

        /// <summary>
        /// A driver is identified by CNP and FP together, so the same CNP can appear once per FP.
        /// Returns null when that pair is not found.
        /// </summary>
        public async Task<Soferi> GetSoferiByCNP(string CNP, string NrFP)
        {
            return await database.Table<Soferi>().Where(rs => rs.CNP == CNP && rs.FPP == NrFP).FirstOrDefaultAsync();
        }

        /// <summary>
        /// ID-based update-or-insert rule, as in SaveBiletEmis.
        /// </summary>
        public async Task<int> SaveSoferi(Soferi item)
        {
            if (item.ID > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteSoferi(Soferi item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> DeleteAllSoferi()
        {
            var allItems = await database.Table<Soferi>().ToListAsync();

            if (allItems != null)
            {
                foreach (Soferi itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region Condus

        public async Task<List<Condus>> GetCondus()
        {
            return await database.Table<Condus>().ToListAsync();
        }

        /// <summary>
        /// Returns the Condus rows of an FP whose EndDrive is still DateTime.MinValue, meaning they
        /// have not been given an end time yet.
        /// </summary>
        public async Task<List<Condus>> GetCondusByFP(string id)
        {
            return await database.Table<Condus>().Where(rs => rs.FPP == id && rs.EndDrive == DateTime.MinValue).ToListAsync();
        }

        /// <summary>
        /// Despite the name, this filters only on FPP, so open rows are returned together with
        /// finished ones.
        /// </summary>
        public async Task<List<Condus>> GetCondusByFPEnded(string id)
        {
            return await database.Table<Condus>().Where(rs => rs.FPP == id).ToListAsync();
        }

        /// <summary>
        /// Matches by the numeric Sofer field, not by CNP, and keeps only rows whose IDServerEND is
        /// still 0.
        /// </summary>
        public async Task<List<Condus>> GetCondusBySofer(string strNrFP, int idsofer)
        {
            return await database.Table<Condus>().Where(c => c.FPP == strNrFP && c.Sofer == idsofer && c.IDServerEND == 0).ToListAsync();
        }

        /// <summary>
        /// ID-based update-or-insert rule, as in SaveBiletEmis.
        /// </summary>
        public async Task<int> SaveCondus(Condus item)
        {
            if (item.ID > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteCondus(Condus item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> DeleteAllCondus()
        {
            var allItems = await database.Table<Condus>().ToListAsync();

            if (allItems != null)
            {
                foreach (Condus itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region Calatori

        public async Task<List<Calatori>> GetCalatori()
        {
            // ToListAsync already returns a list, and this copies it into a new List before
            // returning it.
            return new List<Calatori>(await database.Table<Calatori>().ToListAsync());
        }

        public async Task<List<Calatori>> GetCalatoriByFP(string nrFP)
        {
            // Returns every passenger row for one FP, copied into a new list. The list is empty
            // when there are none.
            return new List<Calatori>(await database.Table<Calatori>().Where(rs => rs.FPP == nrFP).ToListAsync());
        }

        /// <summary>
        /// Finds the passenger with the given ticket code within one FP and returns null both when
        /// no row matches and when any exception occurs. Callers therefore cannot tell a missing
        /// passenger from a failed query.
        /// </summary>
        public async Task<Calatori> GetCalatoriByCode(string nrFP, string nrBilet)
        {
            try
            {
                Calatori calatori = await database.Table<Calatori>().Where(c => c.FPP == nrFP && c.Bilet == nrBilet).FirstOrDefaultAsync();

                if (calatori != null)
                {
                    // Both dates are converted with DateTime.ToLocalTime on the returned object
                    // only. Values of Kind Local stay unchanged, while Utc and Unspecified values
                    // are shifted by the device's offset. Saving this object back stores the
                    // shifted values.
                    calatori.dtain = calatori.dtain.ToLocalTime();
                    calatori.dtaout = calatori.dtaout.ToLocalTime();
                }

                return calatori;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// ID-based update-or-insert rule, as in SaveBiletEmis.
        /// </summary>
        public async Task<int> SaveCalatori(Calatori item)
        {
            if (item.ID > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteCalatori(Calatori item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> DeleteAllCalatori()
        {
            var allItems = await database.Table<Calatori>().ToListAsync();

            if (allItems != null)
            {
                foreach (Calatori itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region TariColetarie

        /// <summary>
        /// Returns a new ObservableCollection of all stored rows, and editing it does not change
        /// the table. The same pattern is used for the other Coletarie lookup tables below.
        /// </summary>
        public async Task<ObservableCollection<TariColetarie>> GetTariColetarie()
        {
            return new ObservableCollection<TariColetarie>(await database.Table<TariColetarie>().ToListAsync());
        }

        /// <summary>
        /// IDMobile-based update-or-insert rule, as in SaveFoaieParcurs.
        /// </summary>
        public async Task<int> SaveTariColetarie(TariColetarie item)
        {
            if (item.IDMobile > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteTariColetarie(TariColetarie item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> DeleteAllTariColetarie()
        {
            var allItems = await database.Table<TariColetarie>().ToListAsync();

            if (allItems != null)
            {
                foreach (TariColetarie itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region JudeteColetarie

        public async Task<ObservableCollection<JudeteColetarie>> GetJudeteColetarie()
        {
            return new ObservableCollection<JudeteColetarie>(await database.Table<JudeteColetarie>().ToListAsync());
        }

        /// <summary>
        /// IDMobile-based update-or-insert rule, as in SaveFoaieParcurs.
        /// </summary>
        public async Task<int> SaveJudeteColetarie(JudeteColetarie item)
        {
            if (item.IDMobile > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteJudeteColetarie(JudeteColetarie item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> DeleteAllJudeteColetarie()
        {
            var allItems = await database.Table<JudeteColetarie>().ToListAsync();

            if (allItems != null)
            {
                foreach (JudeteColetarie itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region LocalitatiColetarie

        public async Task<ObservableCollection<LocalitatiColetarie>> GetLocalitatiColetarie()
        {
            return new ObservableCollection<LocalitatiColetarie>(await database.Table<LocalitatiColetarie>().ToListAsync());
        }

        /// <summary>
        /// IDMobile-based update-or-insert rule, as in SaveFoaieParcurs.
        /// </summary>
        public async Task<int> SaveLocalitatiColetarie(LocalitatiColetarie item)
        {
            if (item.IDMobile > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteLocalitatiColetarie(LocalitatiColetarie item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> DeleteAllLocalitatiColetarie()
        {
            var allItems = await database.Table<LocalitatiColetarie>().ToListAsync();

            if (allItems != null)
            {
                foreach (LocalitatiColetarie itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region AutoColetarie

        public async Task<ObservableCollection<AutoColetarie>> GetAutoColetarie()
        {
            return new ObservableCollection<AutoColetarie>(await database.Table<AutoColetarie>().ToListAsync());
        }

        /// <summary>
        /// IDMobile-based update-or-insert rule, as in SaveFoaieParcurs.
        /// </summary>
        public async Task<int> SaveAutoColetarie(AutoColetarie item)
        {
            if (item.IDMobile > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteAutoColetarie(AutoColetarie item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> DeleteAllAutoColetarie()
        {
            var allItems = await database.Table<AutoColetarie>().ToListAsync();

            if (allItems != null)
            {
                foreach (AutoColetarie itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region SoferColetarie

        public async Task<ObservableCollection<SoferColetarie>> GetSoferColetarie()
        {
            return new ObservableCollection<SoferColetarie>(await database.Table<SoferColetarie>().ToListAsync());
        }

        /// <summary>
        /// IDMobile-based update-or-insert rule, as in SaveFoaieParcurs.
        /// </summary>
        public async Task<int> SaveSoferColetarie(SoferColetarie item)
        {
            if (item.IDMobile > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteSoferColetarie(SoferColetarie item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> DeleteAllSoferColetarie()
        {
            var allItems = await database.Table<SoferColetarie>().ToListAsync();

            if (allItems != null)
            {
                foreach (SoferColetarie itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region DateColete

        /// <summary>
        /// The flag splits the DateColete rows into two groups. Passing true returns rows with
        /// IsIntrare true, and false returns the rest.
        /// </summary>
        public async Task<ObservableCollection<DateColete>> GetDateColete(bool isIntrare)
        {
            return new ObservableCollection<DateColete>(await database.Table<DateColete>().Where(rs => rs.IsIntrare == isIntrare).ToListAsync());
        }

        public async Task<ObservableCollection<DateColete>> GetDateColeteNotServer(bool isIntrare)
        {
            // Adds the condition IDServer below 1 to the IsIntrare filter, so rows with IDServer 0
            // or a negative value are returned and rows with any positive IDServer are left out.
            return new ObservableCollection<DateColete>(await database.Table<DateColete>().Where(rs => rs.IsIntrare == isIntrare && rs.IDServer < 1).ToListAsync());
        }

        /// <summary>
        /// IDMobile-based update-or-insert rule, as in SaveFoaieParcurs.
        /// </summary>
        public async Task<int> SaveDateColete(DateColete item)
        {
            if (item.IDMobile > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteDateColete(DateColete item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> DeleteAllDateColete()
        {
            var allItems = await database.Table<DateColete>().ToListAsync();

            if (allItems != null)
            {
                foreach (DateColete itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region FirmaColet

        public async Task<ObservableCollection<FirmaColet>> GetFirmaColet()
        {
            return new ObservableCollection<FirmaColet>(await database.Table<FirmaColet>().ToListAsync());
        }

        /// <summary>
        /// IDMobile-based update-or-insert rule, as in SaveFoaieParcurs.
        /// </summary>
        public async Task<int> SaveFirmaColet(FirmaColet item)
        {
            if (item.IDMobile > 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                return await database.InsertAsync(item);
            }
        }

        public async Task<int> DeleteFirmaColet(FirmaColet item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> DeleteAllFirmaColet()
        {
            var allItems = await database.Table<FirmaColet>().ToListAsync();

            if (allItems != null)
            {
                foreach (FirmaColet itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region AddCollet

        /// <summary>
        /// Returns the colet records created on the day of selectedData, or null when the query
        /// throws. Callers have to handle null as well as an empty collection.
        /// </summary>
        public async Task<ObservableCollection<SaveAddColet>> GetSaveAddColet(DateTime selectedData)
        {

            try
            {
                // The comparison uses selectedData.Date, which is midnight of that day. For
                // example, 14:30 on a given day is compared as 00:00, so only rows whose
                // CreateDate is exactly that midnight are returned.
                return new ObservableCollection<SaveAddColet>(await database.Table<SaveAddColet>().Where(rs => rs.CreateDate == selectedData.Date).ToListAsync());
            }
            catch (Exception Ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up a colet by its GUID text and returns null when no row has it.
        /// </summary>
        public async Task<SaveAddColet> GetSaveAddColetByGUID(string guid)
        {

            return await database.Table<SaveAddColet>().Where(rs => rs.GUID == guid).FirstOrDefaultAsync();
        }

        /// <summary>
        /// GUID decides between update and insert, so the caller's IDMobile is not used to choose
        /// the branch.
        /// </summary>
        public async Task<int> SaveSaveAddColet(SaveAddColet item)
        {
            // This extra read is needed because a new item coming from elsewhere may share a GUID
            // with a stored row while having no IDMobile of its own.
            var tmpItem = await database.Table<SaveAddColet>().Where(rs => rs.GUID == item.GUID).FirstOrDefaultAsync();

            if (tmpItem != null) //update
            {
                // Copying the stored IDMobile onto the incoming item makes UpdateAsync overwrite
                // the existing row instead of missing it. If the copy were dropped, an item with
                // an unset key would update nothing and return 0.
                item.IDMobile = tmpItem.IDMobile;
                return await database.UpdateAsync(item);
            }
            else //insert
            {
                return await database.InsertAsync(item);
            }
        }

        /// <summary>
        /// Deletes one colet record by its primary key. The name has no table suffix, unlike the
        /// other delete methods.
        /// </summary>
        public async Task<int> Delete(SaveAddColet item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Same row-by-row clearing as the other delete-all methods, and it also always returns 0.
        /// </summary>
        public async Task<int> DeleteAllSaveAddColet()
        {
            var allItems = await database.Table<SaveAddColet>().ToListAsync();

            if (allItems != null)
            {
                foreach (SaveAddColet itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }

        #endregion

        #region GreutateAWB

        /// <summary>
        /// Returns the weight rows linked to one colet by IDColet. It returns an empty list when
        /// there are none and null when the query throws.
        /// </summary>
        public async Task<List<GreutateAWB>> GetGrutatiByColet(int idColet)
        {

            try
            {
                return await database.Table<GreutateAWB>().Where(rs => rs.IDColet == idColet).ToListAsync();
            }
            catch (Exception Ex)
            {
                return null;
            }
        }


        /// <summary>
        /// Looks up an existing row by the item's own IDMobile and updates it if found, otherwise
        /// inserts. An IDMobile that matches no stored row, such as 0 on a new item, leads to an
        /// insert.
        /// </summary>
        public async Task<int> SaveGreutateAWB(GreutateAWB item)
        {
            var tmpItem = await database.Table<GreutateAWB>().Where(rs => rs.IDMobile == item.IDMobile).FirstOrDefaultAsync();

            if (tmpItem != null) //update
            {
                // The found row was matched on IDMobile, so the value copied here equals the one
                // the item already has.
                item.IDMobile = tmpItem.IDMobile;
                return await database.UpdateAsync(item);
            }
            else //insert
            {
                return await database.InsertAsync(item);
            }
        }

        /// <summary>
        /// Deletes one weight row by its primary key and returns the number of rows removed.
        /// </summary>
        public async Task<int> DeleteGreutateAWB(GreutateAWB item)
        {
            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Same row-by-row clearing as the other delete-all methods, and it also always returns 0.
        /// </summary>
        public async Task<int> DeleteAllGreutateAWB()
        {
            var allItems = await database.Table<GreutateAWB>().ToListAsync();

            if (allItems != null)
            {
                foreach (GreutateAWB itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }
        #endregion

        #region PredareColet

        /// <summary>
        /// Returns every stored handover row in a new ObservableCollection, or null if the query
        /// throws.
        /// </summary>
        public async Task<ObservableCollection<PredareColet>> GetPredareColet()
        {

            try
            {
                return new ObservableCollection<PredareColet>(await database.Table<PredareColet>().ToListAsync());
            }
            catch (Exception Ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup-then-update-or-insert rule as SaveGreutateAWB, matching on IDMobile. An
        /// IDMobile with no stored row leads to an insert.
        /// </summary>
        public async Task<int> SavePredareColet(PredareColet item)
        {
            var tmpItem = await database.Table<PredareColet>().Where(rs => rs.IDMobile == item.IDMobile).FirstOrDefaultAsync();

            if (tmpItem != null) //update
            {
                item.IDMobile = tmpItem.IDMobile;
                return await database.UpdateAsync(item);
            }
            else //insert
            {
                return await database.InsertAsync(item);
            }
        }

        /// <summary>
        /// Deletes one handover row by its primary key and returns the number of rows removed.
        /// </summary>
        public async Task<int> DeletePredareColet(PredareColet item)
        {

            return await database.DeleteAsync(item);
        }

        /// <summary>
        /// Clears the handover table one row at a time and returns 0 whatever the number of rows
        /// deleted.
        /// </summary>
        public async Task<int> DeleteAllPredareColet()
        {
            var allItems = await database.Table<PredareColet>().ToListAsync();

            if (allItems != null)
            {
                foreach (PredareColet itemDel in allItems)
                {
                    await database.DeleteAsync(itemDel);
                }
            }

            return 0;
        }
        #endregion

    }
}
