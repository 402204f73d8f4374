/*
 * Reads job listings and their applications and stores new applications. Carriers lists the
 * listings, finds one by id and counts its applicants; CarrierRegistrations lists every
 * application and inserts one. An application links to its listing through CarrierId.
 */
using System;
using System.Collections.Generic;

namespace LanleRia.DAL
{
    public class Carriers
    {
        public List<Entities.Carriers> GetCarriersList(ref int TotalRecord)
        {
            // Highest CarrierId first; TotalRecord is the number of rows returned, as nothing is
            // paged.
            return Db.List<Entities.Carriers>("SELECT * FROM Carriers ORDER BY CarrierId DESC", ref TotalRecord);
        }

        public Entities.Carriers GetCarriersById(long CarrierId, ref int result)
        {
            return Db.One<Entities.Carriers>("SELECT * FROM Carriers WHERE CarrierId = @CarrierId", out result, new { CarrierId });
        }

        /// <summary>The number of applicants for the carrier.</summary>
        public int GetCarrierRegistrationsCount(long CarrierId, ref int result)
        {
            // result is always 1. A carrier with no applicants returns 0, and the long from COUNT
            // is narrowed to int.
            result = 1;
            return Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM CarrierRegistrations WHERE CarrierId = @CarrierId", new { CarrierId }));
        }
    }

    public class CarrierRegistrations
    {
        public List<Entities.CarrierRegistrations> GetCarrierRegistrationsList(ref int TotalRecord)
        {
            return Db.List<Entities.CarrierRegistrations>("SELECT * FROM CarrierRegistrations ORDER BY CarrierRegistrationId DESC", ref TotalRecord);
        }

        public long FECarrierRegistrationInsert(Entities.CarrierRegistrations objCarrierRegistrations)
        {
            // InsertedTime is the server's UTC time, not a value from the object; the return is 1
            // when the row went in and 0 otherwise, not the new id.
            return Db.Execute(@"INSERT INTO CarrierRegistrations (CarrierId, FirstName, LastName, Email, Phone, linkedURL, WebsiteURL, ResumeURL,
                IpAddress, CreatedBy, UpdatedBy, InsertedTime) VALUES (@CarrierId, @FirstName, @LastName, @Email, @Phone, @linkedURL, @WebsiteURL,
                @ResumeURL, @IpAddress, @CreatedBy, @UpdatedBy, @Now)", objCarrierRegistrations, new { Now = DateTime.UtcNow });
        }
    }
}
