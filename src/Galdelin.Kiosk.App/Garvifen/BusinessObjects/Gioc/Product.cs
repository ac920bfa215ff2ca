/*
 * Holds one bill item for a service account: payable amounts, the payee and payer details, the
 * meters and a parameters flag. RecommendedSum, MinSum, MaxSum and Debt are nullable, so a missing
 * amount stays distinct from zero.
 */
using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.Gioc.ItemData;

namespace Garvifen.BusinessObjects.Gioc;

public class Product
{
    public string ProductId { get; set; }
    public int ServiceId { get; set; }
    public long Account { get; set; }
    public string Address { get; set; }
    public string UserName { get; set; }
    public string Description { get; set; }
    public decimal? RecommendedSum { get; set; }
    public decimal? MinSum { get; set; }
    public decimal? MaxSum { get; set; }
    public decimal? Debt { get; set; }
    public DateTime? Date { get; set; }
    public BankingDetails BankingDetails { get; set; }
    public List<Meter> Meters { get; set; }
    public Parameters Parameters { get; set; }

}
