/*
 * Manages custom form definitions and the rows of values entered against them, all kept in a
 * file-backed simple storage under FileNames.FormEntities. Form definitions sit in the Forms
 * store, while each form's value rows sit in a store named by that form's id. Fields are
 * identified by their Order number, which is also the key each value row uses for that field's
 * value, so orders must stay stable once data exists. Create, Update and Delete do no checks
 * themselves; the ValidateBefore methods hold those checks and return error codes instead of
 * throwing. Priority methods renumber forms to keep a gapless ordering, and file-typed fields keep
 * uploaded bytes in binary storage under a path built from company, field order and value-row id.
 */
using System;
using AutoMapper;
using System.Linq;
using Domino.Utility;
using System.Web.Hosting;
using System.Collections.Generic;
using Domino.FileIO.Excel;
using Domino.CommonResource;
using Domino.FileIO.Utility;
using Domino.ViewModels.Contracts;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.ViewModels.ViewModels.DynamicForm;
using Domino.FileIO.ReportProfiles.ExcelProfiles;
using Domino.FileStorage.Storage;
using Domino.FileStorage;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Constants = Domino.CommonResource.Constants;

namespace Domino.ServiceLayer
{
    public class FormService : BaseService, IFormService
    {
        /// <summary>
        /// Holds both the form definitions and every form's value rows; a value store is addressed
        /// by the form id as a string.
        /// </summary>
        private readonly ISimpleFileStorage _simpleFileStorage;
        /// <summary>
        /// Holds uploaded files for File-typed fields, scoped by form id.
        /// </summary>
        private readonly IBinaryFileStorage _binaryFileStorage;
        private readonly IExcelWriter _excelWriter;
        private readonly IMapper _mapper;
        private readonly IFluentValidationService _validationService;

        public FormService(ISimpleFileStorage simpleFileStorage, IMapper mapper, IBinaryFileStorage binaryFileStorage, IExcelWriter excelWriter, IFluentValidationService validationService)
        {
            _simpleFileStorage = simpleFileStorage;
            _mapper = mapper;
            _binaryFileStorage = binaryFileStorage;
            _excelWriter = excelWriter;
            _validationService = validationService;
        }
        
        public FormViewModel GetForm(int id)
        {
            var form = FindForm(id);
            return _mapper.Map<FormViewModel>(form);
        }

        /// <summary>
        /// Loads every stored form definition from storage on each call.
        /// </summary>
        private List<CustomForm> GetFormsRepository()
            => _simpleFileStorage.FindAll<CustomForm>(FileNames.FormEntities, FileNames.Forms).ToList();

        /// <summary>
        /// Returns all forms sorted by ascending Priority.
        /// </summary>
        public List<FormViewModel> GetList(int companyId)
        {
            return _mapper.Map<List<FormViewModel>>(GetFormsRepository().OrderBy(p => p.Priority).ToList());
        }

        public CustomForm FindForm(int id)
        {
            return _simpleFileStorage.Find<CustomForm>(FileNames.FormEntities, id, FileNames.Forms);
        }
        #region [ - CREATE - ]
        /// <summary>
        /// Checks run in order and stop at the first failing group: validator errors are returned
        /// as they are, then the root-company rule, then title uniqueness. An empty list means the
        /// model may be created.
        /// </summary>
        public List<ErrorMessage> ValidateBeforeCreate(FormViewModel model)
        {
            var errorMessages = _validationService.Validate(model);
            if (ListHelper.HasItems(errorMessages))
                return errorMessages;

            // The validator produced no items, so a fresh list is started for the business-rule
            // errors.
            errorMessages = new List<ErrorMessage>();
            if (!model.IsRootCompany)
            {
                errorMessages.Add(new ErrorMessage
                {
                    Code = Constants.ErrorCodes.JustRootCompanyCanManipulateForms
                });
                return errorMessages;
            }

            // For a new form the Id is 0, so any stored form with exactly the same title, compared
            // case-sensitively, is a conflict.
            if (HasSimilarTitle(model.Id, model.Title))
            {
                errorMessages.Add(new ErrorMessage
                {
                    Code = Constants.ErrorCodes.FormWithSimilarNameAlreadyExists
                });
                return errorMessages;
            }

            return errorMessages;
        }

        /// <summary>
        /// Field orders are overwritten with 1..n in list order, whatever the client sent; for
        /// three fields the orders become 1, 2 and 3. These orders later key every stored value.
        /// </summary>
        public FormViewModel Create(FormViewModel model)
        {
            int order = 0;
            model.Fields.ForEach(p => p.Order = ++order);
            var form = _mapper.Map<CustomForm>(model);

            // The result of AddOrUpdate is mapped back, so the response carries what storage
            // returned rather than the incoming model.
            form = Save(form);
            var res = _mapper.Map<FormViewModel>(form);
            res.Added = true;
            return res;
        }
        #endregion

        #region [ - UPDATE - ]

        /// <summary>
        /// Returns at most one error, from the first failing check in this order: validator, root
        /// company, duplicate title, archived, then field changes that conflict with stored data.
        /// The form argument is the stored version of the form being edited.
        /// </summary>
        public List<ErrorMessage> ValidateBeforeUpdate(FormViewModel model, CustomForm form)
        {
            var errorMessages = _validationService.Validate(model);
            if (ListHelper.HasItems(errorMessages))
                return errorMessages;

            if (!model.IsRootCompany)
            {
                return new List<ErrorMessage>
                {
                    new ErrorMessage
                    {
                        Code = Constants.ErrorCodes.JustRootCompanyCanManipulateForms
                    }
                };
            }

            if (HasSimilarTitle(model.Id, model.Title))
            {
                return new List<ErrorMessage>
                {
                    new ErrorMessage
                    {
                        Code = Constants.ErrorCodes.FormWithSimilarNameAlreadyExists
                    }
                };
            }

            if (form.Archived)
            {
                return new List<ErrorMessage>
                {
                    new ErrorMessage
                    {
                        Code = Constants.ErrorCodes.UnableToUpdateOrDeleteArchivedForm
                    }
                };
            }
            
            // Once value rows exist, fields are matched to stored fields by Order. A stored field
            // may only be dropped if no row holds a non-null value under its order. For example,
            // with stored orders 1, 2 and 3 and non-null values only under 1 and 3, omitting field
            // 2 passes but omitting field 3 fails.
            if (HasAnyValueForThisForm(model.Id))
            {
                var fieldOrders = GetFormValueOrders(model.Id);
                foreach (var field in form.Fields)
                {
                    // Matching by Order means a renamed field that keeps its Order counts as the
                    // same field.
                    var modelField = model.Fields.FirstOrDefault(p => p.Order == field.Order);
                    if (modelField == null && fieldOrders.Contains(field.Order))
                    {
                        return new List<ErrorMessage>
                        {
                            new ErrorMessage
                            {
                                Code = Constants.ErrorCodes.UnableToUpdateFieldDueToData
                            }
                        };
                    }

                    // A data type change is refused for any matched field, even one whose stored
                    // values are all null.
                    if (modelField != null && modelField.DataType != field.DataType)
                    {
                        return new List<ErrorMessage>
                        {
                            new ErrorMessage
                            {
                                Code = Constants.ErrorCodes.UnableToUpdateFieldDueToData
                            }
                        };
                    }
                }
            }
            return new List<ErrorMessage>();
        }

        /// <summary>
        /// Kept fields hold their non-zero orders; new fields, sent with Order 0, are numbered
        /// after the highest order found in both the stored and the incoming fields. For stored
        /// orders 1, 2 and 5, a model keeping 1 and 2 and adding two fields gives the new ones 6
        /// and 7, so order 5's old values never attach to a new field.
        /// </summary>
        public FormViewModel Update(FormViewModel model, CustomForm originalForm)
        {
            var sameOrderFields = model.Fields.Where(p => p.Order != 0).ToList();
            int order = originalForm.Fields.Select(p => p.Order).DefaultIfEmpty(0).Max();
            sameOrderFields.ForEach(p => order = Math.Max(order, p.Order));

            var newOrderFields = model.Fields.Where(p => p.Order == 0).ToList();
            if (ListHelper.HasItems(newOrderFields))
            {
                newOrderFields.ForEach(p => p.Order = ++order);
            }

            var form = _mapper.Map<CustomForm>(model);
            form.Priority = model.Priority;
            form = Save(form);

            return _mapper.Map<FormViewModel>(form);
        }
        #endregion
        /// <summary>
        /// Returns null when deletion is allowed, otherwise a single error from the first failing
        /// check: root company, existing data, then archived. The form is loaded only when the
        /// caller does not pass it.
        /// </summary>
        public ErrorMessage ValidateBeforeDelete(int id, bool isRootCompany, CustomForm form = null)
        {
            form = form ?? FindForm(id);
            if (!isRootCompany)
            {
                return new ErrorMessage
                {
                    Code = Constants.ErrorCodes.JustRootCompanyCanManipulateForms
                };
            }

            // Unlike update, any stored value row at all blocks deletion.
            if (HasAnyValueForThisForm(id))
            {
                return new ErrorMessage
                {
                    Code = Constants.ErrorCodes.UnableToDeleteFormDueToData
                };
            }

            if (form.Archived)
            {
                return new ErrorMessage
                {
                    Code = Constants.ErrorCodes.UnableToUpdateOrDeleteArchivedForm
                };
            }

            return null;
        }
        /// <summary>
        /// Removes the definition from the Forms store, then drops the whole value store named by
        /// the form id.
        /// </summary>
        public void Delete(int id)
        {
            _simpleFileStorage.Delete<CustomForm>(FileNames.FormEntities, p => p.Id == id, FileNames.Forms);
            _simpleFileStorage.DeleteDb(FileNames.FormEntities, id.ToString());
        }
        #region [ - PRIORITY - ]

        public int GetLastPriority()
        {
            return base.GetLastPriority(GetFormsRepository().AsQueryable());
        }

        /// <summary>
        /// Opens a slot at the given priority by shifting every form at or after it one place down.
        /// With forms at 1, 2 and 3 and an insert at 2, the old 2 and 3 become 3 and 4. The shifted
        /// forms are returned.
        /// </summary>
        public List<FormViewModel> RearrangePrioritiesBeforeCreate(int priority)
        {
            var forms = GetFormsFromPriority(priority);
            ChangePriority(forms, priority + 1);
            return _mapper.Map<List<FormViewModel>>(forms);
        }

        /// <summary>
        /// Shifts the forms between the old and new positions; the branch taken is explained on the
        /// private GetList.
        /// </summary>
        public List<FormViewModel> RearrangePrioritiesBeforeUpdate(int oldPriority, int newPriority)
        {
            return _mapper.Map<List<FormViewModel>>(GetList(oldPriority, newPriority));
        }

        /// <summary>
        /// Passing one past the last priority forces the fill-the-gap branch of GetList. After
        /// deleting priority 3 from 1, 2, 3, 4, 5, the forms at 4 and 5 become 3 and 4.
        /// </summary>
        public List<FormViewModel> RearrangePrioritiesAfterDelete(int targetPriority)
        {
            return _mapper.Map<List<FormViewModel>>(GetList(targetPriority, GetLastPriority() + 1));
        }

        public bool IsLowerPriorityExist(int targetPriority)
        {
            return GetFormsRepository().IsLowerPriorityExist(targetPriority);
        }
        #endregion
        #region [ - ADDITION - ]

        /// <summary>
        /// Any form with Priority 0 triggers a full renumbering before filtering, and the list is
        /// reloaded so the new priorities are used.
        /// </summary>
        public PageWithPriorityModel<FormViewModel> FilterBy(FormFilterModel model)
        {
            var list = GetList(model.CompanyId);
            if (list.Any(p => p.Priority == 0))
            {
                ResetPriorities();
                list = GetList(model.CompanyId);
            }
            if (!model.ShowArchived)
                list = list.Where(p => !p.Archived).ToList();
            // Title search is a case-sensitive substring match.
            if (!string.IsNullOrWhiteSpace(model.SearchKey))
                list = list.Where(p => p.Title.Contains(model.SearchKey)).ToList();
            // Total is counted after filtering but before paging, so it covers all matches rather
            // than just the page.
            var total = list.Count;
            // A PageNumber of 0 or less returns every match unpaged.
            if (model.PageNumber > 0)
                list = list.OrderBy(p => p.Priority).ToList().Paging(model.PageNumber, model.PageSize).ToList();
            // LastPriority comes from all stored forms, not from the filtered list.
            return new PageWithPriorityModel<FormViewModel>
            {
                List = list.OrderBy(p => p.Priority).ToList(),
                Total = total,
                LastPriority = GetLastPriority()
            };
        }

        /// <summary>
        /// Flips the archived flag, so calling it twice restores the original state.
        /// </summary>
        public FormViewModel SetArchiveState(int id)
        {
            var form = FindForm(id);
            form.Archived = !form.Archived;
            Save(form);
            return _mapper.Map<FormViewModel>(form);
        }
        #endregion
        #region [ - DATA - ]
        /// <summary>
        /// Walks the form's fields in stored order and returns the first problem found, or null
        /// when every field passes. A value counts as empty only when it is null or its string form
        /// is exactly empty, so a value of only spaces is present. Empty optional fields are
        /// skipped.
        /// </summary>
        public ErrorMessage ValidateValues(FormValueSetModel model)
        {
            var form = _simpleFileStorage.Find<CustomForm>(FileNames.FormEntities, model.FormId, FileNames.Forms);
            foreach (var field in form.Fields)
            {
                var modelField = model.Values.FirstOrDefault(p => p.Key == field.Order);
                if (modelField.Value == null || modelField.Value.ToString() == string.Empty)
                {
                    if (!field.Required) continue;
                    return new ErrorMessage(Constants.ErrorCodes.NoValueForRequiredField,
                        new KeyValuePair
                        {
                            Key = "RequiredField", 
                            Value = field.Name
                        })
                    {
                        // PropertyName carries the field Order, which lets the caller point at the
                        // failing input.
                        PropertyName = $"{field.Order}"
                    };
                }

                var valid = true;
                // Only Quantitative and Date fields are type-checked; every other data type
                // accepts any non-empty value.
                switch (field.DataType)
                {
                    case FieldDataType.Quantitative:
                        valid = decimal.TryParse(modelField.Value.ToString(), out var decimalValue);
                        break;
                    case FieldDataType.Date:
                        valid = DateTime.TryParse(modelField.Value.ToString(), out var dateValue);
                        break;
                }
                if (!valid)
                {
                    return new ErrorMessage
                    {
                        Code = Constants.ErrorCodes.InvalidValueForField,
                        PropertyName = $"{field.Order}",
                        KeyValues =
                        {
                            new KeyValuePair
                            {
                                Key = "RequiredField",
                                Value = field.Name
                            }
                        }
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Looks for an existing row for this form and company by either stored Id or ClientId. The
        /// company id used here comes from CreatedByCategoryId. If no row is found, a new one is
        /// created; otherwise the existing row's values are replaced.
        /// </summary>
        public ResponseModel<FormDataRowViewModel> SetFormValue(FormValueSetModel model)
        {
            var formValue = GetFormValue(model.FormId, model.Id, model.CreatedByCategoryId);
            if (formValue == null)
            {
                formValue = _mapper.Map<FormValue>(model);
                // Id is reset so storage treats the row as new, while the caller's id is kept as
                // ClientId so a later call with that same id finds the row through GetFormValue's
                // second lookup.
                formValue.Id = 0;
                formValue.ClientId = model.Id;
            }
            else
            {
                formValue.UserId = model.CreatedByUserId;
                // Values are replaced wholesale, so any field left out of the model loses its
                // stored value.
                formValue.Values.Clear();
                model.Values.ForEach(p => formValue.Values.Add(p.Key, p.Value));
            }

            // The timestamp is refreshed on every save, so TimeCreated really records the last
            // change and is shown as LastUpdate in masterdata rows.
            formValue.SetCreatedDate();
            Save(formValue, model.FormId);
            var form = GetForm(model.FormId);

            var response = new ResponseModel<FormDataRowViewModel>();
            var row = new FormDataRowViewModel
            {
                Id = formValue.Id
            };
            // The returned row has one cell per form field in the definition's order, with a null
            // value where nothing was stored.
            foreach (var field in form.Fields)
            {
                row.Cells.Add(new FormDataCellViewModel
                {
                    Order = field.Order,
                    Value = formValue.Values.FirstOrDefault(p => p.Key == field.Order).Value
                });
            }

            row.Added = true;
            response.Models.Add(row);
            return response;
        }

        /// <summary>
        /// Records the uploaded file's name, with its path stripped, as the value of the given
        /// field, then stores the bytes. The value row is saved before the file is stored.
        /// </summary>
        public void SetFormValue(FormFileImportModel model)
        {
            var fileName = System.IO.Path.GetFileName(model.FileName);
            var formValue = GetFormValue(model.FormId, model.Id, model.CompanyId);
            if (formValue == null)
            {
                formValue = new FormValue
                {
                    CompanyId = model.CompanyId,
                    UserId = model.UserId,
                    ClientId = model.Id
                };
                formValue.Values.Add(model.FieldOrder, fileName);
            }
            else
            {
                // Remove then Add replaces an earlier file name for the same field.
                formValue.Values.Remove(model.FieldOrder);
                formValue.Values.Add(model.FieldOrder, fileName);
            }

            formValue.SetCreatedDate();
            Save(formValue, model.FormId);

            // The storage directory is built from the company, the field order and formValue.Id
            // read after the save, the same path that DownloadStoredFile and DeleteStoredFile
            // compose later.
            var directoryPath = PathHelpers.ComposeFormValueFilePath(model.CompanyId, model.FieldOrder, formValue.Id);
            // The bytes are first written to a temporary file whose mapped physical path is handed
            // to binary storage. The temporary file is then removed.
            var tempDirectory = FileUtility.GenerateFile(model.FileBytes, PathHelpers.TemporaryFiles, fileName);
            var mappedPath = HostingEnvironment.MapPath(tempDirectory ?? string.Empty);
            _binaryFileStorage.StoreFile(FileNames.FormEntities, directoryPath, fileName, mappedPath, $"{model.FormId}");
            FileUtility.Delete(tempDirectory);
        }

        /// <summary>
        /// A clientId of 0 means the caller has no row yet, so null is returned. Otherwise the id
        /// is tried first as a stored Id and then as a ClientId, both within the company. A row
        /// with Id 7 and ClientId 1234 is found by either number, but a different row whose Id is
        /// 1234 would win the first lookup.
        /// </summary>
        private FormValue GetFormValue(int formId, int clientId, int companyId)
        {
            if (clientId == 0) return null;
            var formValue = _simpleFileStorage.Find<FormValue>(FileNames.FormEntities, p => p.CompanyId == companyId && p.Id == clientId, $"{formId}");
            if (formValue == null)
            {
                formValue = _simpleFileStorage.Find<FormValue>(FileNames.FormEntities, p => p.CompanyId == companyId && p.ClientId == clientId, $"{formId}");
            }

            return formValue;
        }

        /// <summary>
        /// Deletes every File field's stored file for the row, then the row itself, matching on
        /// stored Id only and not on ClientId.
        /// </summary>
        public void DeleteCompanyData(FormDataDeleteModel model)
        {
            var form = GetForm(model.FormId);
            foreach (var field in form.Fields.Where(p => p.DataType == FieldDataType.File).ToList())
            {
                var directoryPath = PathHelpers.ComposeFormValueFilePath(model.CompanyId, field.Order, model.Id);
                _binaryFileStorage.DeleteFile(FileNames.FormEntities, directoryPath, $"{model.FormId}");
            }

            _simpleFileStorage.Delete<FormValue>(FileNames.FormEntities, p => p.CompanyId == model.CompanyId && p.Id == model.Id, $"{model.FormId}");
        }

        /// <summary>
        /// The field entry is removed and the row saved before the binary file is deleted.
        /// </summary>
        public void DeleteStoredFile(FormFileDeleteModel model)
        {
            var formValue = GetFormValue(model.FormId, model.Id, model.CompanyId);
            var directoryPath = PathHelpers.ComposeFormValueFilePath(model.CompanyId, model.FieldOrder, formValue.Id);
            formValue.Values.Remove(model.FieldOrder);
            Save(formValue, model.FormId);
            _binaryFileStorage.DeleteFile(FileNames.FormEntities, directoryPath, $"{model.FormId}");
        }

        /// <summary>
        /// A form without fields returns an empty page. Company types other than Masterdata and
        /// Simple also fall through with an empty result.
        /// </summary>
        public FormDataPageModel FormDataFilterBy(FormDataFilterModel model)
        {
            var res = new FormDataPageModel();
            var form = GetForm(model.FormId);
            if (!ListHelper.HasItems(form.Fields)) return res;
            switch (model.CompanyType)
            {
                case CompanyType.Masterdata:
                    var rows = FilterMasterdataData(model, form);
                    res.Fields = form.Fields;
                    res.Total = rows.Count;
                    // A numeric SortProperty names a field Order and is sorted through Sort on
                    // cell values; any other text is passed to the OrderBy extension as a row
                    // property name. Excel export takes every row without paging.
                    if (model.ForExcel)
                        res.List = model.SortProperty.IsMatch(GeneralPatterns.IntNumberPattern)
                            ? Sort(rows, model.SortProperty, model.SortDirection)
                            : rows.OrderBy(model.SortProperty, (int)model.SortDirection).ToList();
                    else
                        res.List = model.SortProperty.IsMatch(GeneralPatterns.IntNumberPattern)
                            ? Sort(rows, model.SortProperty, model.SortDirection).Paging(model.PageNumber, model.PageSize).ToList()
                            : rows.OrderBy(model.SortProperty, (int)model.SortDirection).Paging(model.PageNumber, model.PageSize).ToList();
                    break;
                // Simple rows arrive already sorted by FilterSimpleCompanyData, and Fields is not
                // filled for this company type.
                case CompanyType.Simple:
                    rows = FilterSimpleCompanyData(model, form);
                    res.Total = rows.Count;
                    res.List = rows.Paging(model.PageNumber, model.PageSize).ToList();
                    break;
            }

            return res;
        }

        /// <summary>
        /// Builds one row per stored value row of the requesting company, with one cell per form
        /// field. It then applies a case-sensitive search over the cells' string values and sorts
        /// by field order when SortProperty is numeric.
        /// </summary>
        private List<FormDataRowViewModel> FilterSimpleCompanyData(FormDataFilterModel model, FormViewModel form)
        {
            var formValues = _simpleFileStorage.FindAll<FormValue>(FileNames.FormEntities, p => p.CompanyId == model.CompanyId, $"{form.Id}").ToList();
            var rows = new List<FormDataRowViewModel>();
            if (ListHelper.HasItems(formValues))
            {
                foreach (var formValue in formValues)
                {
                    var row = new FormDataRowViewModel
                    {
                        Id = formValue.Id
                    };
                    foreach (var field in form.Fields)
                    {
                        row.Cells.Add(new FormDataCellViewModel
                        {
                            Order = field.Order,
                            Value = formValue.Values.FirstOrDefault(p => p.Key == field.Order).Value
                        });
                    }
                    rows.Add(row);
                }
            }

            if (!string.IsNullOrWhiteSpace(model.SearchKey))
                rows = rows.Where(p => p.Cells.Any(x => x.Value != null && x.Value.ToString().Contains(model.SearchKey))).ToList();

            rows = Sort(rows, model.SortProperty, model.SortDirection);
            return rows;
        }

        /// <summary>
        /// Gathers the value rows of every listed company and emits them grouped by company, in the
        /// order of model.Companies. Returns an empty list when none of those companies has data.
        /// </summary>
        private List<FormDataRowViewModel> FilterMasterdataData(FormDataFilterModel model, FormViewModel form)
        {
            var categoryIds = model.Companies.Select(p => p.Id).ToList();
            var formValues = _simpleFileStorage.FindAll<FormValue>(FileNames.FormEntities, p => categoryIds.Contains(p.CompanyId), $"{model.FormId}").ToList();

            if (!ListHelper.HasItems(formValues))
                return new List<FormDataRowViewModel>();

            // Excel export drops File fields, which have no cell value to print.
            var fields = (model.ForExcel
                     ? form.Fields.Where(p => p.DataType != FieldDataType.File).OrderBy(p => p.Order).ToList()
                     : form.Fields.OrderBy(p => p.Order).ToList());

            var rows = new List<FormDataRowViewModel>();
            foreach (var company in model.Companies)
            {
                var values = formValues.Where(p => p.CompanyId == company.Id).ToList();

                if (ListHelper.HasItems(values))
                {
                    foreach (var value in values)
                    {
                        // When the parent is the requesting company itself, its name comes from
                        // the model; otherwise the parent is looked up among the listed companies
                        // and stays null if absent.
                        var row = new FormDataRowViewModel
                        {
                            Id = value.Id,
                            CreatedByCategoryId = company.Id,
                            CompanyName = company.Name,
                            NationalIdentity = company.NationalIdentity,
                            CompanyParent = company.ParentId == model.CompanyId
                                                             ? model.CompanyName
                                                             : model.Companies
                                                                    .FirstOrDefault(p => p.Id == company.ParentId)?.Name,
                            LastUpdate = value.TimeCreated,
                            CreatedByUserId = value.UserId
                        };
                        foreach (var field in fields)
                        {
                            var modelValue = value.Values.FirstOrDefault(p => p.Key == field.Order);
                            var singleValue = modelValue.Value;

                            // Date values are turned into Persian-calendar text here, before
                            // search and sorting, so both work on the converted text.
                            if (field.DataType == FieldDataType.Date && singleValue != null)
                                singleValue = Convert.ToDateTime(singleValue).ToPersianDate(false);

                            row.Cells.Add(new FormDataCellViewModel
                            {
                                Name = $"{field.Order}",
                                Order = field.Order,
                                Value = singleValue
                            });
                        }
                        rows.Add(row);
                    }
                }
            }

            // Search matches either the company name or any cell's string value, case-sensitively.
            if (!string.IsNullOrWhiteSpace(model.SearchKey))
                rows = rows.Where(p => p.CompanyName.Contains(model.SearchKey) || p.Cells.Any(x => x.Value != null && x.Value.ToString().Contains(model.SearchKey)))
                           .ToList();
            return rows;
        }

        /// <summary>
        /// orderProperty must parse as an integer field Order; rows lacking that cell sort as an
        /// empty string. A non-numeric property leaves the rows in their current order.
        /// </summary>
        private List<FormDataRowViewModel> Sort(List<FormDataRowViewModel> rows, string orderProperty, SortDirection sortDirection)
        {
            if (int.TryParse(orderProperty, out var number))
            {
                switch (sortDirection)
                {
                    case SortDirection.Ascending:
                        rows = rows.OrderBy(p => p.Cells.FirstOrDefault(x => x.Order == number)?.Value ?? string.Empty).ToList();
                        break;
                    case SortDirection.Descending:
                        rows = rows.OrderByDescending(p => p.Cells.FirstOrDefault(x => x.Order == number)?.Value ?? string.Empty).ToList();
                        break;
                }
            }
            return rows;
        }

        /// <summary>
        /// Adds one dynamic column per field to the CompanyInfoExcelProfile columns, named by the
        /// field Order so it lines up with the cell names set in masterdata rows. The field's
        /// display name is used as the header, and File fields are marked excluded.
        /// </summary>
        public ReturnModel<string> GenerateFormDataExcel(List<FormFieldViewModel> fields, List<FormDataRowViewModel> rows)
        {
            var reportColumns = new List<ReportColumn>();
            foreach (var field in fields)
            {
                reportColumns.Add(new ReportColumn
                {
                    Order = field.Order,
                    Name = $"{field.Order}",
                    PersianName = field.Name,
                    Excluded = field.DataType == FieldDataType.File
                });
            }
            var excelProfile = new CompanyInfoExcelProfile();
            excelProfile.AddDynamicColumns(reportColumns);

            var reportRows = rows.CreateReportRows(excelProfile.ReportColumns);
            var model = new ExcelRequestModel
            {
                ExcelType = excelProfile.ReportEntity,
                ReportColumns = excelProfile.ReportColumns,
                ReportRows = reportRows,
                SheetName = "DynamicFormDataResult"
            };

            return _excelWriter.GenerateExcel(model);
        }

        /// <summary>
        /// Copies the stored file for one field of one row into the temporary folder and returns
        /// its app-relative path with the tilde removed. When no file is stored, an empty string is
        /// returned.
        /// </summary>
        public string DownloadStoredFile(FormFileDownloadModel model)
        {
            var folderPath = PathHelpers.ComposeFormValueFilePath(model.CompanyId, model.FieldOrder, model.Id);
            var fileName = System.IO.Path.GetFileName(_binaryFileStorage.GetFileName(FileNames.FormEntities, folderPath, $"{model.FormId}"));
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return string.Empty;
            }

            // The temporary folder is checked before the copy, as the file is written there.
            FileUtility.CheckFolder(HostingEnvironment.MapPath(PathHelpers.TemporaryFiles));
            var filePath = $"{PathHelpers.TemporaryFiles}{fileName}";
            var mappedPath = HostingEnvironment.MapPath(filePath);

            _binaryFileStorage.ReadFile(FileNames.FormEntities, folderPath, mappedPath, $"{model.FormId}");

            return filePath.RemoveTilde();
        }
        #region [ - OTHER METHODS - ]

        /// <summary>
        /// For an existing form, its own record is excluded, so saving a form under its current
        /// title is not a conflict.
        /// </summary>
        private bool HasSimilarTitle(int id, string title)
        {
            if (id != 0)
                return _simpleFileStorage.Find<CustomForm>(FileNames.FormEntities, p => p.Title == title && p.Id != id, FileNames.Forms) != null;
            return _simpleFileStorage.Find<CustomForm>(FileNames.FormEntities, p => p.Title == title, FileNames.Forms) != null;
        }

        /// <summary>
        /// Both conditions must hold: the form's value store exists and it contains at least one
        /// row.
        /// </summary>
        private bool HasAnyValueForThisForm(int id)
        {
            return _simpleFileStorage.IsDbCreated(FileNames.FormEntities, id.ToString()) && _simpleFileStorage.Any<FormValue>(FileNames.FormEntities, id.ToString());
        }

        /// <summary>
        /// Collects the distinct field orders that hold a non-null value in at least one row of the
        /// form.
        /// </summary>
        private List<int> GetFormValueOrders(int id)
        {
            return _simpleFileStorage.FindAll<FormValue>(FileNames.FormEntities, $"{id}")
                                     .ToList()
                                     .SelectMany(p => p.Values)
                                     .Where(p => p.Value != null)
                                     .Select(p => p.Key)
                                     .Distinct()
                                     .ToList();
        }

        #endregion
        #endregion
        #region [ - SAVE - ]

        private CustomForm Save(CustomForm form)
        {
            return _simpleFileStorage.AddOrUpdate(FileNames.FormEntities, form, FileNames.Forms);
        }

        /// <summary>
        /// Value rows go into the store named by their form id, not into the Forms store.
        /// </summary>
        private FormValue Save(FormValue value, int id)
        {
            return _simpleFileStorage.AddOrUpdate(FileNames.FormEntities, value, $"{id}");
        }
        #endregion
        #region [ - RESET PRIORITY - ]

        /// <summary>
        /// Does nothing unless some form has Priority 0; otherwise every form is renumbered from 1
        /// by ascending Id, discarding earlier priorities. For Ids 3, 1, 2 with priorities 0, 5, 2,
        /// the result is Id 1 = 1, Id 2 = 2 and Id 3 = 3.
        /// </summary>
        private void ResetPriorities()
        {
            var forms = GetFormsRepository();
            if (forms.All(p => p.Priority != 0))
                return;
            forms = forms.OrderBy(p => p.Id).ToList();
            var priority = 1;
            forms.ForEach(p =>
            {
                p.Priority = priority++;
                Save(p);
            });
        }

        /// <summary>
        /// Returns the forms at or after the given priority, in ascending priority order.
        /// </summary>
        private List<CustomForm> GetFormsFromPriority(int priority)
        {
            return GetFormsRepository().OrderBy(p => p.Priority).Where(p => p.Priority >= priority).ToList();
        }

        /// <summary>
        /// Assigns consecutive priorities from targetPriority in the list's current priority order,
        /// saving each form. Forms at 2 and 3 with a target of 3 become 3 and 4.
        /// </summary>
        private void ChangePriority(List<CustomForm> list, int targetPriority)
        {
            list = list.OrderBy(p => p.Priority).ToList();
            foreach (var form in list)
            {
                form.Priority = targetPriority;
                Save(form);
                targetPriority++;
            }
        }

        /// <summary>
        /// Shifts the forms between a form's old position and its target and returns the forms it
        /// changed. If the target lies past the last priority, everything above the old position
        /// moves up by one to close the gap. If the target is smaller, forms in [target, old) move
        /// down one, so moving 5 to 2 turns 2, 3, 4 into 3, 4, 5. If the target is larger, forms in
        /// (old, target] move up one, so moving 2 to 4 turns 3, 4 into 2, 3. Equal positions change
        /// nothing.
        /// </summary>
        private List<CustomForm> GetList(int priority, int targetPriority)
        {
            var list = GetFormsRepository();
            var res = new List<CustomForm>();
            if (GetLastPriority() < targetPriority)
            {
                res = list.Where(p => p.Priority > priority)
                          .ToList();
                ChangePriority(res, priority);
            }
            else if (priority > targetPriority)
            {
                res = list.Where(p => p.Priority >= targetPriority && p.Priority < priority)
                          .ToList();
                ChangePriority(res, targetPriority + 1);
            }
            else if (priority < targetPriority)
            {
                res = list.Where(p => p.Priority > priority && p.Priority <= targetPriority)
                          .ToList();
                ChangePriority(res, priority);
            }
            return res;
        }
        #endregion
    }
}
