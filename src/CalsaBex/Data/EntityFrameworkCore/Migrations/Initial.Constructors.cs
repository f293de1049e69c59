/*
 * Gives the Initial migration an empty public constructor, with nullable reference annotations
 * switched off.
 */
#nullable disable

namespace CalsaBex.Data.EntityFrameworkCore.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class Initial : Migration
    {
        #region Constructors

        /// <summary>
        /// EF Core creates migrations through a public parameterless constructor; this one adds no
        /// setup.
        /// </summary>
        public Initial()
        {
        }

        #endregion
    }
}
