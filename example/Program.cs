using System;
using Microsoft.Extensions.Configuration;
using rPlanControl.dal;
using rPlanControl.dal.Entities;
using rPlanControl.dal.ManagersDAO;

// Reads appsettings.json as a calling program does, then plans one day: a subcontractor with a
// worker, a work with both linked, the day planned and the worker on it.
var config = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
string stamp = DateTime.Now.ToString("HHmmss");

var contractor = new SubContractor { Name = "Excavaciones Norte " + stamp, Abbreviation = "EXN" + stamp, SubContractorType = (int)ContractorType.Company };
new ContractistesDAO(config).SubContractorEdit(contractor);

var workerDAO = new WorkerDAO(config);
var worker = new Worker { Names = "Marta", Surnames = "Puig", Dninumber = "X" + stamp, SubContractorId = contractor.SubContractorId, WorkerType = (int)WorkerType.Salaried };
workerDAO.SaveWorker(worker);

var workDAO = new WorkDAO(config);
var work = new Work { Code = "OB-" + stamp, Alias = "Edificio Sur", Abbreviation = "ESUR", StartDate = DateTime.Today, EndDate = DateTime.Today.AddMonths(2) };
workDAO.SaveWork(work);
// Linking the contractor links its workers to the work as well.
workDAO.SaveWorkContractor(new WorkContractor { WorkId = work.WorkId, ContractorId = contractor.SubContractorId, isactive = true });

DateTime day = DateTime.Today.AddDays(1);
workDAO.SaveDayPlan(new DayPlan { WorkId = work.WorkId, PlanDate = day, Planned = true });
int workWorkerId = workerDAO.WorkWorkerExist(work.WorkId, worker.WorkerId);
workDAO.SaveDayPlanWorkWorkerFix(0, true, work.WorkId, workWorkerId, day.ToString("yyyy-MM-dd"));

Console.WriteLine($"Work {work.WorkId} {work.Code} '{work.Alias}', planned on {day:yyyy-MM-dd}");
foreach (var c in workDAO.GetContractorsForWorkByDay(work.WorkId, day))
    Console.WriteLine($"  contractor {c.ContractorId} {c.ContractorName}: planned={c.Planned}, authorisation={c.Status}");
foreach (var w in workerDAO.GetWorkersForPlannedDayWorkContractor(work.WorkId, contractor.SubContractorId, day))
    Console.WriteLine($"  worker {w.WorkerId} {w.WorkerName}: planned={w.Planned}, day row {w.DayWorkPlanId}");
