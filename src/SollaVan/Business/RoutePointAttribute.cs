/*
 * Loads one RoutePoint row by id into read-only fields as soon as the object is constructed, and
 * builds a CustomerPoint from the row's address and customer ids. Loading also writes back to the
 * same row: a null IdAddress is set to 0, and IdCustomer is replaced when CustomerPoint reports a
 * mismatch. A null column leaves its field at the default, which is 0, false or null.
 */
using System;
using System.Data.SqlServerCe;
using SollaVan.Data;
using System.Collections;

namespace SollaVan.Business
{
  class RoutePointAttribute
  {
    private int _id;
    private CustomerPoint _routePoint;
    private int _nomer;
    private bool _makeOrder;
    private bool _makePayment;
    private bool _makePlatByDoc;
    private bool _makeSurvey;
    /// <summary>
    /// Stays null when the DayOfWeek column is null, so callers can tell "no day set" apart from
    /// any real day value.
    /// </summary>
    private short? _dayOfWeek = null;

    private RoutePointAttribute()
    {
    }

    /// <summary>
    /// Get runs here, so the properties hold the database values from the moment of construction.
    /// </summary>
    public RoutePointAttribute(int id)
    {
      _id = id;
      Get();
    }

    public int Id
    {
      get
      {
        return _id;
      }
    }

    public int Nomer
    {
      get
      {
        return _nomer;
      }
    }

    public short? DayOfWeek
    {
      get
      {
        return _dayOfWeek;
      }
    }

    public CustomerPoint RoutePoint
    {
      get
      {
        return _routePoint;
      }
    }

    public bool MakeOrder
    {
      get
      {
        return _makeOrder;
      }
    }

    public bool MakePayment
    {
      get
      {
        return _makePayment;
      }
    }

    public bool MakePlatByDoc
    {
      get
      {
        return _makePlatByDoc;
      }
    }

    public bool MakeSurvey
    {
      get
      {
        return _makeSurvey;
      }
    }

    private void Get()
    {
      using (SqlCeCommand command = new SqlCeCommand("SELECT IdAddress, IdCustomer, Nomer, DayOfWeek, MakeOrder, MakeCash, MakePlat, MakeSurvey FROM RoutePoint WHERE Id = " + _id.ToString()))
      {
        object[] values = null;

        // The first element of the list is taken as the row for _id; its values follow the SELECT
        // order, so indexes 0 to 7 match the column list.
        ArrayList al = SollaVan.Data.Database.ReadValues(command, 0);
        values = (object[])al[0];

        int idCustomer = 0;
        int idCustomerPoint = 0;

        if (values[0] != DBNull.Value)
        {
          idCustomerPoint = Convert.ToInt32(values[0]);
        }
        else
        {
          // Stores 0 in place of a null IdAddress, and idCustomerPoint is also left at 0.
          using (SqlCeCommand updateCommand = new SqlCeCommand("UPDATE RoutePoint SET IdAddress = 0 WHERE Id = " + _id.ToString()))
          {
            SollaVan.Data.Database.InsertUpdateDelete(updateCommand);
          }
        }

        if (values[1] != DBNull.Value)
        {
          idCustomer = Convert.ToInt32(values[1]);
        }

        // For example, a null IdAddress and an IdCustomer of 5 produce CustomerPoint(0, 5).
        _routePoint = new CustomerPoint(idCustomerPoint, idCustomer);

        if (_routePoint.CustomerDontCorrespondWithAddress)
        {
          // Writes the customer id that CustomerPoint settled on back to the row, so the stored
          // customer matches the address.
          using (SqlCeCommand updateCommand = new SqlCeCommand("UPDATE RoutePoint SET IdCustomer = " + _routePoint.IdCustomer.ToString() + " WHERE Id = " + _id.ToString()))
          {
            SollaVan.Data.Database.InsertUpdateDelete(updateCommand);
          }
        }

        if (values[2] != DBNull.Value)
        {
          _nomer = Convert.ToInt32(values[2]);
        }

        if (values[3] != DBNull.Value)
        {
          _dayOfWeek = Convert.ToInt16(values[3]);
        }

        if (values[4] != DBNull.Value)
        {
          _makeOrder = Convert.ToBoolean(values[4]);
        }

        // MakeCash feeds MakePayment and MakePlat feeds MakePlatByDoc, so the property names
        // differ from the column names.
        if (values[5] != DBNull.Value)
        {
          _makePayment = Convert.ToBoolean(values[5]);
        }

        if (values[6] != DBNull.Value)
        {
          _makePlatByDoc = Convert.ToBoolean(values[6]);
        }

        if (values[7] != DBNull.Value)
        {
          _makeSurvey = Convert.ToBoolean(values[7]);
        }
      }
    }
  }
}
