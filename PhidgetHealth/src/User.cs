/*
 * Holds one person's ID, name, height, sex and weight history. Weights are kept in a Hashtable
 * keyed by measurement DateTime. weightDates is a separately sorted copy of those keys, rebuilt on
 * every Set, so the list stays ordered without sorting the table. Get reads a weight for a date
 * taken from either collection. Height is used in centimetres elsewhere, divided by 100 in the BMI
 * calculation.
 */
using System;
using System.Collections;

namespace PhidgetHealth
{
	//========================================================================
	// ユーザ
	//
	//========================================================================
    public class User
    {
        #region 列挙型
        
        public enum Sexes
        {
            Man,
            Woman
        }

        #endregion
        public string   id;
        public string   name;
        public double   height;
        public Sexes    sex;
        /// <summary>
        /// The map from measurement DateTime to weight in kg; it holds one entry per date.
        /// </summary>
        public Hashtable weightHolder; // 測定日、体重
        /// <summary>
        /// Holds the same dates as weightHolder's keys, in ascending order, as long as only Set
        /// changes weightHolder.
        /// </summary>
        public ArrayList weightDates; // 測定日、体重

        #region コンストラクタ
        //====================================================================
        // コンストラクタ
        //
        //====================================================================
        public User()
        {
            weightHolder = new Hashtable();
            weightDates = new ArrayList();
        }

        //====================================================================
        // コンストラクタ
        //
        //====================================================================
        public User( string id, string name, double height, Sexes sex )
        {
            weightHolder = new Hashtable();
            weightDates = new ArrayList();

            this.id = id;
            this.name = name;
            this.height = height;
            this.sex = sex;
        }
        #endregion

        //====================================================================
        // 取得
        //
        //====================================================================
        public double Get( DateTime date )
        {
            // Unboxes the stored double. A date with no entry yields null, and unboxing null
            // throws NullReferenceException.
            return ( (double)weightHolder[date] );
        }

        //====================================================================
        // 設定
        //
        //====================================================================
        public void Set( DateTime date, double weight )
        {
            // Locks this User so the map update and the list rebuild happen together.
            lock( this )
            {
                // Storing an existing date overwrites its weight, so each date has one entry.
                weightHolder[date] = weight;

                // 日付を並び替える
                weightDates.Clear();
                // A new list replaces the old one, so a caller already looping over the old list
                // is not disturbed.
                weightDates = new ArrayList( weightHolder.Keys );
                // DateTime compares by time value, so dates run earliest first.
                weightDates.Sort();
            }
        }
    }
}
